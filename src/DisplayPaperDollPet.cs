using UnityEngine;
using System.Collections;
using A2m;
using A2m.Server;

public class DisplayPaperDollPet
{
	private static float PET_INITIAL_ROTATION = 290.0f; //A good home pet orientation  290
	private static float PET_ZOOM_Y = 9999.70f; //A good home pet Y position
	private static float PET_ZOOM_Z = -2.5f; //A good home pet Z position
	private static float PET_ZOOM_FOV = 30.0f; //A good home pet FOV
	private static float PET_BACKGROUND_Z_POS = -6.0f; //A good home pet Background Z pos
	private float _followPetPositionForSeconds = -1.0f;
	private GameObject PAPER_DOLL_GAME_OBJECT;
	private PetBuilder _petBuilder;
	private PetInformation _petInformation;
	private PetBattleInformation _petBattleInformation; 
	
	private float _lengthOfAnimation;
	private float _timeLeftForAnimationToEnd;
	
	private static DisplayPaperDollPet _instance; 

	public DisplayPaperDollPet()
	{

	}

	public static DisplayPaperDollPet GetInstance()
	{
		if( _instance == null)
		{
			_instance = new DisplayPaperDollPet();
		}
		return _instance;
	}
	
	public void RenderPet( ItemDescription itemDescription, UITexture paperPetTexture )
	{
		// The holder field is overwritten below, so any previous pet must be destroyed first or it
		// stays in the scene.
		DestoryPet();
		
		SetupRenderPet( paperPetTexture );
		
		GameFlow.SceneData.AssetBundleDownloadManager.StartDownloadOfThisBundle( OnPetLoaded, itemDescription.PrefabName, itemDescription.PrefabName, false );
	}
	
	public void RenderPet(string prefabName, UITexture paperPetTexture)
	{
		DestoryPet();
		
		SetupRenderPet(paperPetTexture);
		
		GameFlow.SceneData.AssetBundleDownloadManager.StartDownloadOfThisBundle(OnPetLoaded, prefabName, prefabName, false);
	}
	
	public void DestoryPet()
	{
		if( PAPER_DOLL_GAME_OBJECT != null )
		{
			GameObject.DestroyImmediate( PAPER_DOLL_GAME_OBJECT );
		}
	}
	
	public void PlayPetBattleAnimation(int abilityTier)
	{
		// Standard pets, or a battle pet not loaded yet, play no attack.
		if(_petBattleInformation == null) {
			return;
		}
		
		float spread = 1.0f;
		_lengthOfAnimation = _petBattleInformation.PlayPetBattleAttack(abilityTier, true);			
		// The follow camera runs until the attack ends plus one second of spread; a 2.5 second
		// attack started at time 10 keeps tracking until 13.5.
		_timeLeftForAnimationToEnd = Time.time + _lengthOfAnimation + spread;
		
		AnimationController animationController = PAPER_DOLL_GAME_OBJECT.GetComponent<AnimationController>();
		// The coroutine runs on the pet's own component, so destroying the pet stops it. Each call
		// starts another loop, and all of them share the latest deadline.
		animationController.StartCoroutine(PaperDollFollowCam());
	}
	
	private IEnumerator PaperDollFollowCam()
	{	
		Transform meshTransform = PAPER_DOLL_GAME_OBJECT.GetComponentInChildren<SkinnedMeshRenderer>().transform;	
		
		while(_timeLeftForAnimationToEnd > Time.time) {
			GameFlow.PaperDollCam.transform.LookAt(meshTransform);
			yield return null;
		}
		
		// Going back to idle also resets the camera rotation that the LookAt loop changed.
		PlayIdleAnimation();
	}
	
	private void SetupRenderPet( UITexture paperPetTexture )
	{
		paperPetTexture.Texture = GameFlow.HUDWindow.PaperDollTexture;
		paperPetTexture.SetDisplay( true );
		GameFlow.PaperdollCloner.DisplayCam( true );
	
		//Create an empty game object to hold the pet. This is needed for unloading the pets later.
		PAPER_DOLL_GAME_OBJECT = new GameObject("PaperPet");
		// Only the yaw is set, in degrees; x and z keep their current values.
		Vector3 rotateVector = PAPER_DOLL_GAME_OBJECT.transform.rotation.eulerAngles;
		rotateVector.y = PET_INITIAL_ROTATION;
		PAPER_DOLL_GAME_OBJECT.transform.rotation = Quaternion.Euler( rotateVector );
	}
	
	private void OnPetLoaded( string prefabName, object data)
	{
		// Only acts when the returned name matches the user data; both download calls pass the
		// prefab name as both, so only the requested pet's bundle is built.
		if( prefabName == (string)data )
		{
			GameObject standardPetGO = (GameObject)GameFlow.SceneData.AssetBundleDownloadManager.GetMainAsset( prefabName );
		
			_petInformation = standardPetGO.GetComponent<PetInformation>();
			// For battle pets this stays empty until a successful build sets it to the built
			// pet's instance.
			PetBattleInformation prefabBattleInformation = standardPetGO.GetComponent<PetBattleInformation>();
			_petBattleInformation = null;
			
			if(prefabBattleInformation != null)
			{
				PetBattleBuilder builder = new PetBattleBuilder(PAPER_DOLL_GAME_OBJECT, standardPetGO.GetComponent<PetBattleInformation>(), PetBattleReadyCB);
			}
			else
			{
				_petBuilder = new PetBuilder(PAPER_DOLL_GAME_OBJECT, standardPetGO.GetComponent<PetInformation>(), PetReadyCB );
			}
		}
	}
	
	private void PetReadyCB( bool success, System.Collections.Generic.Dictionary<PetAnimInfo.AnimType, System.Collections.Generic.List<PetAnimInfo>> dict )
	{
		PlayIdleAnimation();
		SetupPaperDollCameraAfterDownload();
	}
	
	private void PlayIdleAnimation()
	{
		string animType = PetAnimInfo.AnimType.Stand.ToString();
	
		SkinnedMeshRenderer petSkin = PAPER_DOLL_GAME_OBJECT.GetComponentInChildren<SkinnedMeshRenderer>();
		petSkin.updateWhenOffscreen = true; // For some reason this cause the meshes to combine properily when idling
		
		if(_petBattleInformation != null)
		{
			_petBattleInformation.PlayPetBattleAction(PetBattleArena.PetBattleGlobalType.Idle, true);
			_petBattleInformation.PetBattleParticlesController.StopAllParticles();
		}
		else {
			AnimationController petAnimationController = PAPER_DOLL_GAME_OBJECT.GetComponent<AnimationController>();
			petAnimationController.SetWrapMode( animType, WrapMode.Loop );
			petAnimationController.Play( animType );
		}
	
		//Slightly turn the camera to face the pet. bad hardcoded angle, but it works for now.
		GameFlow.PaperDollCam.transform.localRotation = Quaternion.Euler(0f, 180f, 0f);
	}
	
	private void PetBattleReadyCB(bool success, PetBattleInformation petInfo, 
	System.Collections.Generic.Dictionary<PetBattleArena.PetBattleGlobalType, System.Collections.Generic.List<PetAnimInfo>> globalDict,
	System.Collections.Generic.Dictionary<PetBattleArena.PetBattleAbilityIndex, System.Collections.Generic.List<PetAnimInfo>> abilityDict)
	{
		if(success)
		{
			_petBattleInformation = petInfo;
			_petBattleInformation.AnimGlobalInfoByName = globalDict;
			_petBattleInformation.AnimAbilityInfoByName = abilityDict;
		
			_petBattleInformation.PlayPetBattleAction(PetBattleArena.PetBattleGlobalType.Idle, true);
			SetupPaperDollCameraAfterDownload();
		}
	}

	private void SetupPaperDollCameraAfterDownload()
	{
		//Look to the Monkey or Penguin, which is our base
		GameObject paperdollGO = GameFlow.PaperDollMonkey;

		//Move the pet to the correct position in real 3D space.
		PAPER_DOLL_GAME_OBJECT.transform.position = new Vector3(paperdollGO.transform.position.x, PET_ZOOM_Y, PET_ZOOM_Z);
		
		//Move the paper doll camere to the pet, do it in it's local x, so it 'zooms in' onto the pets head.
		GameFlow.PaperDollCam.fov = PET_ZOOM_FOV;			//Attractively zoom in on the pet		
		
		if(_petBattleInformation != null)
		{	
		 	Vector3 cameraPetBattlePos = GameFlow.PaperDollCam.transform.position;
			// With the pet at 9999.70, this puts the camera 1.3 units above it, against 0.25 for
			// standard pets.
			cameraPetBattlePos.y = 10001.0f; //Hack for PetBattle Camera
			GameFlow.PaperDollCam.transform.position = cameraPetBattlePos;
		}
		else
		{	
			Vector3 cameraPos = GameFlow.PaperDollCam.transform.position;
			cameraPos.y = 9999.95f; //Move our camera a little higher up
			GameFlow.PaperDollCam.transform.position = cameraPos;
		}

		//Adjust the background so it's game camera matches up with the paperdoll camera
		float newX = GameFlow.PaperdollCloner.PaperDollBackground.transform.position.x;
		float newY = GameFlow.PaperdollCloner.PaperDollBackground.transform.position.y;
		// Only z changes; the background keeps its x and y.
		GameFlow.PaperdollCloner.PaperDollBackground.transform.position = new Vector3(newX, newY, PET_BACKGROUND_Z_POS);
		
		// Only the first renderer found is toggled on each object.
		paperdollGO.GetComponentInChildren<Renderer>().enabled = false; //disable the default paperdoll
		PAPER_DOLL_GAME_OBJECT.GetComponentInChildren<Renderer>().enabled = true; //enable the pet
	}
	
	public PetBuilder PaperDollPetBuilder {
		get { return _petBuilder; }
	}
	
	public PetInformation PaperDollPetInformation {
		get { return _petInformation; }
	}
}
