using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// The local avatar's animation: a state adds its clip to the avatar's AnimationController under an animation name and
	// cross-fades to it; the sync event that tells the others sends that name as its AnimType id.
	[Collection("Engine")]
	public class AnimationTests
	{
		static AnimationController Avatar(out GameObject avatar)
		{
			avatar = new GameObject("MA#Tester");
			AnimationController controller = avatar.AddComponent<AnimationController>();
			controller.RegisterAnimation(avatar.AddComponent<Animation>());
			return controller;
		}

		[Fact]
		public void PlayedClipIsSentByItsAnimTypeId()
		{
			GameObject avatar;
			AnimationController controller = Avatar(out avatar);

			Assert.True(controller.AddAnim(new AnimationClip { name = "idle01" }, "idle01", WrapMode.Loop));
			controller.CrossFade("idle01", 0.1f);

			Animation_SyncEvent sent = new Animation_SyncEvent("MA#Tester", 0f, false, controller.CurrentlyPlayingAnimationName, 1f, 0f, controller.AnimFadeTime);
			Assert.Equal(((int)SyncEvent.AnimType.idle01).ToString(), sent.EventDataList[1]);
			Assert.Equal("idle01", new Animation_SyncEvent(sent).AnimName);
			Object.DestroyImmediate(avatar);
		}

		[Fact]
		public void ClipNotAddedIsNotPlayed()
		{
			GameObject avatar;
			AnimationController controller = Avatar(out avatar);

			Assert.False(controller.AddAnim((string)null, "walk", WrapMode.Loop));
			controller.CrossFade("walk", 0.1f);

			Assert.Equal(string.Empty, controller.CurrentlyPlayingAnimationName);
			Object.DestroyImmediate(avatar);
		}

		// a widget's bounce (UIAnimation) stopped mid-bounce puts the widget back at its rest place
		[Fact]
		public void StoppedBounceReturnsToItsRestPlace()
		{
			GameObject arrow = new GameObject("HintArrow");
			UILabel label = ConfirmationWindowTests.Widget<UILabel>(arrow);
			label.RenderWindow.WindowParams = new Rect(100, 200, 20, 20);
			label.SetDisplay(false);   // no frame moves it
			UIAnimation animation = arrow.AddComponent<UIAnimation>();
			animation.BounceFromStart = true;
			UnityEngine.StandIn.Player.Step();   // Start: the bounce plays from y 200

			label.RenderWindow.WindowParams.y = 190;   // mid-bounce
			animation.PlayAnimation(false);

			Assert.Equal(200f, label.RenderWindow.WindowParams.y);
			Object.DestroyImmediate(arrow);
		}

		[Fact]
		public void EnemyParticleCallbackBeforeItsInitIsPassedOn()
		{
			// an enemy without a ParticlesController whose clip fires a particle callback before the server's init event
			GameObject enemy = new GameObject("ENM_Rock");
			enemy.AddComponent<AIController>();
			AnimationController controller = enemy.AddComponent<AnimationController>();

			controller.PlayCallbackParticles(new AnimationEvent { functionName = "PlayCallbackParticles", stringParameter = "FX_Hit" });
			Object.DestroyImmediate(enemy);
		}
	}
}
