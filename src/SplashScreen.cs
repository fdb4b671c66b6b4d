/*
 * Plays the splash sequence: the camera background tweens from black to the configured color in
 * 0.5s. The logo then fades in over 1s, holds for 1s and fades out over 0.5s, and finally the
 * title screen opens.
 */
using UnityEngine;
using UnityEngine.UI;

using DG.Tweening;

using Lean;


[AddComponentMenu("Core/Splash Screen")]
public class SplashScreen : BaseScreen
{
	public Image Logo;
	readonly static Color Clear = new Color (1, 1, 1, 0);

	void Awake()
	{
		Logo.color = Clear;
	}

	public override void OnEnterCameraEnd ()
	{
		base.OnEnterCameraEnd ();

		Camera.main.backgroundColor = Color.black;
		Logo.color = Clear;

		DOTween.Sequence()
			.Append(
				DOTween.Sequence().Append(
					Camera.main.DOColor(Config.BACKGROUND_COLOR, 0.5f)
				)
				.Append(
				Logo.DOFade(1f, 1f))
			)
			.AppendInterval(1f)
			.Append(Logo.DOFade(0f, 0.5f))
			.OnComplete(delegate {
			Quiz.instance.ChangeScreen(Quiz.instance.titleScreen);
		});
	}
}
