using UnityEngine;

// Put on GameObject's whose audio should be controlled by Options menu,
/// but you still want to be able to play simultaneous instances of the
/// sound (otherwise, audio.PlayOneShot. There still may be the occasional
/// extremely close overlap, but this is a common Unity technique.


[AddComponentMenu("Misc/Sound Manager")]
public class	SoundManager : MonoBehaviour
{
	/// <summary>
  /// Reference to the global instance
/// </summary>
public static SoundManager instance;
	/// <summary>
  /// Reference to our audio source
/// </summary>
AudioSource audioSource;
	/// <summary>
  /// If <c>true</c> then all sounds will be muted
/// </summary>
public bool	muted;
	/// <summary>
	/// All the sound effects
/// </summary>
#region Sounds

public enum BGMType
{
	MAIN_MENU =0,
	SOLO =1,
	VERSUS =2,
}
public AudioClip click;
public AudioClip correct;
public AudioClip wrong;
public AudioClip timeUp;
public AudioClip rated;
public AudioClip win;
public AudioClip lose;
public AudioClip draw;
public AudioClip chickenOut;
public AudioClip accept;
public AudioClip pianoNote;

#endregion

#region BGM


[Header("BGM")]
public	AudioSource mainMenuBGM;

#endregion

	/// <summary>
  /// Getting a reference to the global instance
/// </summary>
void	Awake()
{
	// Last instance to wake wins; a second SoundManager in a scene replaces the first as the
	// global reference.
	instance = this;
}

	/// <summary>
  /// Initialization
/// 
/// Looking for an Options savegame and getting a reference to the
/// sound component
/// </summary>
void	Start()
{
		
	audioSource = GetComponent<AudioSource>();
	// A missing "sound" key reads as 1, so sound starts unmuted; only a stored 0 mutes.
	muted = PlayerPrefs.GetInt( "sound", 1) == 0;
	currNote = 1;
	delayNote = 1.5f;
	pow = 0;
}

	/// <summary>
	/// Updates the piano delay.
	/// </summary>
	void Update()
	{
		if (delayNote >0)
		{
		delayNote -= Time.deltaTime;
		// After 1.5 seconds with no piano note the scale restarts from its lowest note.
		if (delayNote<=0)
			{
				currNote=1;
			}
		}
}


	/// <summary>
  /// Play the specified given sound clip
/// </summary>
/// <param name="audio">Audio.</param>
public void	playSound( AudioClip audio)
{
	/// The distinction between PlayOneShot and Play is subtle. Use
	/// PlayOneShot when you have several sounds that you want to play
	/// simultaneously, from the same AudioSource, and you don't need
	/// to loop them or dynamically change their other properties.It
	/// also lets you specify a volume, like an extra parameter that
	/// is multiplied into the volume of your AudioSource itself.
	
	audioSource.pitch = 1;
	// Pitch is reset above so a clip played after a piano note is not transposed.
	if (!muted)
		audioSource.PlayOneShot(audio);
}

public void	PlayBGM(BGMType type)
{
}


float pow;
public		void	playPianoNote( bool isErase = false )
{

	if (!muted)
	{
		// The first note of a run, or any erase, restarts at the base pitch.
		if (currNote>1 && !isErase)
		{
			// Steps of 1 or 2 semitones follow a major-scale pattern; notes 2 and 3 give pow 2 and
			// 4, note 4 adds only 1 for 5.
			pow +=  ( currNote == 4 || currNote == 8 || currNote == 11 || currNote == 15) ?  1f : 2f;
		}
		else
		{
			pow = 0;
		}
		// 1.05946 is the twelfth root of two, so each pow step is one semitone; pow 12 gives about
		// double pitch.
		audioSource.pitch = Mathf.Pow( 1.05946f, pow);
		audioSource.PlayOneShot(pianoNote);
		currNote++;
		delayNote = 1.5f;
	}
}

int currNote;
float delayNote;

public	void	StopAudio()
{
	audioSource.Stop();
}

}
