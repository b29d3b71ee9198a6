using System;
using UnityEngine;

/// <summary>
/// Special UIWidget for displaying monkeys countdown in competition yacks in their center.
/// </summary>
public class UICountdown : UnityEngine.MonoBehaviour
{
	/// <summary>
	/// The images shown in the centers of the competition yacks
	/// The last image listed is replaced by BattleImage when the countdown starts, since the last image is the one
	/// that is shown at the very end of the countdown.
	/// </summary>
	public Texture2D[] CountdownImages;
	
	
	/// <summary>
	/// The background images that will appear behind the CountdownImages during the countdown
	/// </summary>
	public Texture2D[] CountdownImagesBackgrounds;
	
	/// <summary>
	/// The sounds that will play on each countdown image
	/// </summary>
	public string[] SoundForImage;
	
	/// <summary>
	/// The battle image that will be shown in place of the final number in the countdown
	/// </summary>
	public Texture2D BattleImage;
	
	public delegate void OnCountdownImageShownDelegate(int Index);
	/// <summary>
	/// Called when a new image is shown in the countdown
	/// </summary>
	public OnCountdownImageShownDelegate OnCountdownImageShown;
	
	private Vector2 _centerPos = new Vector2();
	private Vector2 _currentImageSize =new Vector2();
	private Vector2 _currentBackgroundImageSize = new Vector2();
	private float _transition=1f;
	private UILabel _number;
	private UILabel _background;
	private UIContainer _container;
	private float _scale;
	private float _alpha;
	private float _timeForEachImage=1f;
	private bool _doAllImages;
	/// <summary>
	/// Time for New to pop up / fade out
	/// </summary>
	public float AnimationTime
	{
		get
		{
			return 0.35f;
		
		}
	}
	
	private int _index;
	
	private Action _countdownDone;

	void Start ()
	{
		_container = GetComponent<UIContainer>();
		_centerPos.x = _container.RenderWindow.WindowParams.x;
		_centerPos.y = _container.RenderWindow.WindowParams.y;
		_container.SetPosition(0,0);
		_container.SetScale(Screen.width, Screen.height);
		_number = transform.FindChild("Label_Number").GetComponent<UILabel>();
		_background = transform.FindChild("Label_Background").GetComponent<UILabel>();
		_doAllImages=false;
	}
	
	public bool StartCountdown(float time,Action done)
	{
		return StartCountdown(time,done,false);
	}
	public bool StartCountdown(float time,Action done,bool isBattle)
	{
		// The last slot is overwritten on every call whatever isBattle says, so the array must
		// hold at least one entry and its original final texture is lost.
		CountdownImages[CountdownImages.Length-1]=BattleImage;
		// Only one countdown runs at a time; a second call while one is pending returns false and
		// its callback is dropped.
		if (_countdownDone==null)
		{
			_countdownDone=done;
			StartAllImages(time);
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Tells them to do a transition from one image to another over TimeForEachImage
	/// </summary>
	/// <param name='TimeForEachImage'>
	/// Time for each image.
	/// </param>
	public void StartAllImages(float TimeForEachImage)
	{
		_doAllImages=true;
		_timeForEachImage=TimeForEachImage;
		SetCurrentImageIndex(0);
	}
	
	/// <summary>
	/// Sets the current image index.  If not doing all images, will work on one image over time
	/// </summary>
	/// <param name='Index'>
	/// Index.
	/// </param>
	public void SetCurrentImageIndex(int Index)
	{
		_index=Index;
		_transition=1f;
		_number.SetDisplay(false);
		_background.SetDisplay(false);
		
		// Out-of-range indices only hide the labels and leave _transition at 1, which Update
		// treats as finished when each image lasts 1 second.
		if (Index<0 || Index>=CountdownImages.Length)
			return;

		_scale=0.5f;
		_alpha=0;
		_transition=0;
		Texture2D texture = CountdownImages[Index];
		// SoundForImage must be at least as long as CountdownImages, since it is indexed with the
		// same value.
		GameFlow.HUDWindow.PlayUISound(SoundForImage[Index]);
		_currentImageSize = new Vector2(texture.width,texture.height);
		_number.ChangeNormalBackground(CountdownImages[Index]);
		_number.SetPosition(0,0);
		_number.SetScale(_currentImageSize*_scale);
		_number.SetAlpha(1f);
		_number.SetDisplay(true);
		
		// Backgrounds are optional per image; a shorter array or a null entry shows no background.
		if (Index < CountdownImagesBackgrounds.Length)
		{
		    Texture2D texture2 = CountdownImagesBackgrounds[Index];
			if (texture2 == null)
			{
				_currentBackgroundImageSize = new Vector2(0,0);
				_background.SetDisplay(false);
			}
			else
			{
				_currentBackgroundImageSize = new Vector2(texture2.width,texture2.height);
				_background.ChangeNormalBackground(CountdownImagesBackgrounds[Index]);
				_background.SetPosition(0,0);
				_background.SetScale(_currentBackgroundImageSize*_scale);
				_background.SetAlpha(1f);
				_background.SetDisplay(true);
			}
		}
				
		// Update the widget, may need to scale the widget based on the image size
		SetSizes();
		if (OnCountdownImageShown != null)
		{
			OnCountdownImageShown(_index);
		}
		
	}
	
	void Update()
	{
		if (_transition != _timeForEachImage)
		{
			// Time accumulates in seconds and is clamped, so the exact equality test below fires
			// once the image's time is used up.
			_transition = Math.Min(_timeForEachImage, _transition + Time.deltaTime/1f);
			if (_transition == _timeForEachImage)
			{
				// Moving past the last index, or any index when not doing all images, ends the
				// countdown.
				_index=_index+1;
				if (_doAllImages && _index<CountdownImages.Length)
				{
					SetCurrentImageIndex(_index);
				}
				else
				{
					_number.SetDisplay(false);
					_background.SetDisplay(false);
					_doAllImages=false;
					// A negative value differs from _timeForEachImage, so Update keeps running but
					// skips the scale and alpha animation until a new index is set.
					_transition = -1;
					if (_countdownDone!=null)
					{
						// The callback is cleared even if it throws, so a later StartCountdown is
						// not blocked forever.
						try
						{
							_countdownDone();
						}
						finally
						{
							_countdownDone=null;
						}
						
					}
				}
			}
			else if (_transition>=0)
			{
				// The first 0.3 seconds grow from 75% to full size while fading in; with 1 second
				// per image, 0.15 seconds gives scale 0.875 and alpha 0.5.
				if (_transition < 0.3f)
				{
					float factor = _transition/0.3f;
					_scale = 0.75f + 0.25f * factor;
					_alpha = factor;
				}
				else if (_transition > _timeForEachImage - 0.05f)
				{
					// The last 0.05 seconds shrink to 80% and fade out; between 0.3 and that
					// window the values stay unchanged.
					float factor = (_transition-(_timeForEachImage-0.05f))/0.05f;
					_scale = 1.0f - factor / 5f;
					_alpha = 1.0f - factor;
				}
			}
			SetSizes();
		}
	}
	
	private void SetSizes()
	{
		// Sizes are reapplied every frame so a changed screen size is picked up.
		_container.SetScale(Screen.width, Screen.height);
		_container.SetAlpha(_alpha);
		_number.SetScale(_currentImageSize*_scale);
		_number.SetPosition(272, 127);
		
		_background.SetScale(_currentBackgroundImageSize*_scale);
		_background.SetPosition(332, 98);
		
		
	}
	
	/// <summary>
	/// Returns true if the countdown is currently active
	/// </summary>
	/// <returns>
	/// <c>true</c> if this instance is displayed; otherwise, <c>false</c>.
	/// </returns>
	public bool IsDisplayed()
	{
		return _number.GetDisplay();
	}
	
}
