/*
 * Boss health bar that also shows how many healing shards remain. SetDamageZone animates the
 * damage meter and SetShardCount picks a shard texture set and records the live shard ids; Update
 * fades the bar in only once both have run. UpdateShard removes a broken shard, swaps the status
 * texture to the new count and plays a blink over that shard's slot. The inherited
 * LifeBarBackgrounds array is reused here to hold the textures for the chosen shard total.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class ShardTextures
{
	/// <summary>
	/// One texture per possible remaining-shard count, from zero upwards.
	/// </summary>
	public List<Texture2D> Textures = new List<Texture2D>(); 
}

[AddComponentMenu("UI/HUD/Windows/Others/UIEnemyLifeBar")]
public class UIBossLifeBar : UIEnemyLifeBar
{
	/// <summary>
	/// Indexed by starting shard count minus one, so entry 0 is the set for a single shard.
	/// </summary>
	public List<ShardTextures> ShardTextures = new List<ShardTextures>(); 
	
	/// <summary>
	/// Horizontal distance between shard slots, used to place the blink.
	/// </summary>
	private const float SHARD_SPACING = 24f;
	
	private UILabel _damageMeterOff;
	private UILabel _lifebarBlink;
	private UILabel _shardStatus;
	private UILabel _shardBlink;
	private UITransitionHandler _damageMeterOffTransitionHandler;
	private UITransitionHandler _lifebarBlinkTransition;
	private UITransitionHandler _shardBlinkTransition;
	
	private float _lifebarWidth;
	
	/// <summary>
	/// Both flags must be true before Update shows the bar; Update resets both, so showing it again
	/// needs both calls again.
	/// </summary>
	private bool _healthInitialized = false;
	private bool _shardInitialized = false;
	
	/// <summary>
	/// Ids of shards still alive; its count indexes LifeBarBackgrounds.
	/// </summary>
	private List<string> _healingShard = new List<string>();
	
	private float _shardBlinkStartPosition;

	protected override void Awake() 
	{
		// Fixed meter speed for this bar, overriding the base default of 50.
		_increaseSpeed = 150f;
		_damageZone = GetComponent<UIContainer>();
		_transitionHandler = GetComponent<UITransitionHandler>();
		_damageMeterOff = transform.FindChild("1_DamageMeterOff").GetComponent<UILabel>();
		_lifebarWidth = Mathf.Abs(_damageMeterOff.RenderWindow.WindowParams.width);
		_damageMeterOffTransitionHandler = _damageMeterOff.GetComponent<UITransitionHandler>();
		_lifebarBlink = transform.FindChild("4_LifebarBlink").GetComponent<UILabel>();
		_lifebarBlinkTransition = _lifebarBlink.GetComponent<UITransitionHandler>();
		
		_shardStatus = transform.FindChild("6_ShardStatus").GetComponent<UILabel>();
		_shardBlink = transform.FindChild("7_ShardBlink").GetComponent<UILabel>();
		_shardBlinkTransition = _shardBlink.GetComponent<UITransitionHandler>();
		// The blink's authored x is kept as slot zero, since UpdateShard moves it.
		_shardBlinkStartPosition = _shardBlink.RenderWindow.WindowParams.x;
	}
	
	/// <summary>
	/// Does not call base.Update, so the bar does not track an enemy or fade out on its own.
	/// </summary>
	protected override void Update() 
	{
		if(_healthInitialized && _shardInitialized)
		{
			_healthInitialized = false;
			_shardInitialized = false;
			_damageZone.SetDisplay(true);
			_transitionHandler.ResetTransition();
			_transitionHandler.SetTransition(true);
		}
	}
	
	public override void SetDamageZone(Texture2D damagedObjectIcon, Texture2D resistanceIcon, int previousHealth, int currentHealth, int maxHealth, int genericLevel, int stars, int resistance, int resisted)
	{
		if( maxHealth != 0 )
		{
			// Same -1 to 0 ratio scheme as the base: previous 80 and current 50 of 100 give -0.2
			// and -0.5; maxHealth 0 keeps the old ratios.
			_initialeRatio = -1f + (float)previousHealth / maxHealth;			
			_finalRatio = -1f + (float)currentHealth / maxHealth;			
		}
		
		if( _damageZone.GetDisplay() == true)
		{
			_lifebarBlink.SetDisplay(true);
			_lifebarBlinkTransition.ResetTransition();
			_lifebarBlinkTransition.SetTransition(false);
		}
		_damageMeterOff.RenderWindow.WindowParams.width = _lifebarWidth * _initialeRatio;
		// Duration is ratio distance times width over 150; a 0.3 change on a 300-wide bar takes
		// 0.6 seconds.
		_damageMeterOffTransitionHandler.Duration = Mathf.Abs(_lifebarWidth * (_finalRatio - _initialeRatio) / _increaseSpeed);
		_damageMeterOffTransitionHandler.SetScaleXTransition(_lifebarWidth, _initialeRatio, _finalRatio);
		
		_oldHealth = currentHealth;
		_healthInitialized = true;
	}	

	public void SetShardCount(List<string> healingShards)
	{
		// Ids are appended, so calls add up, and the texture set is picked from the total before
		// dead shards are removed; the total must be between one and ShardTextures.Count.
		_healingShard.AddRange(healingShards.ToArray());
		
		LifeBarBackgrounds = new Texture2D[ShardTextures[_healingShard.Count-1].Textures.Count];
		LifeBarBackgrounds = ShardTextures[_healingShard.Count-1].Textures.ToArray();
		
		// A shard whose object has no BreakableObjStatus or is dead is dropped; an id with no
		// scene object stays counted. Three shards with one dead use set 2 and show texture 2.
		foreach(string healingShard in healingShards )
		{
			GameObject decorElement = GameFlow.GetSceneObject(healingShard);
			if( decorElement != null)
			{
				BreakableObjStatus breakable = decorElement.GetComponent<BreakableObjStatus>();
				if(breakable == null || breakable.IsDead )
				{
					_healingShard.Remove(healingShard); 
				}
			}
		}
		
		_shardStatus.Content.image = LifeBarBackgrounds[_healingShard.Count];
		_shardInitialized = true;
	}
	
	public void Hide()
	{
		_transitionHandler.ResetTransition();
		_transitionHandler.SetTransition(false);
	}
	
	/// <summary>
	/// Unknown or already removed ids do nothing, so repeated reports for one shard blink only
	/// once.
	/// </summary>
	public void UpdateShard(string shardId)
	{
		if(_healingShard.Contains(shardId))
		{
			_healingShard.Remove(shardId);
			int count = _healingShard.Count;
			
			// With three shards and one broken, count is 2 and the blink goes to start plus 48,
			// the slot of the shard just lost.
			float blinkPosition = _shardBlinkStartPosition + (count * SHARD_SPACING);
			
			// Guard keeps the texture unchanged when the set has fewer entries than the remaining
			// count.
			if( _healingShard.Count < LifeBarBackgrounds.Length)
			{
				_shardStatus.Content.image = LifeBarBackgrounds[count];
			}
			_shardBlink.RenderWindow.WindowParams.x = blinkPosition;
			_shardBlink.SetDisplay(true);
			_shardBlinkTransition.ResetTransition();
			_shardBlinkTransition.SetTransition(false);
		}
	}

	public override void ChooseBackground(int enemyLevel, int stars)
	{

	}
	
	public override void SetEnemyTransform(Transform enemyTransform)
	{

	}

	protected override void PositionLifeBar()
	{

	}
}
