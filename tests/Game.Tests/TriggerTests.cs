using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Game.Tests
{
    // A trigger zone (CollisionZone keeps who is inside from its OnTriggerEnter and OnTriggerExit) as a
    // character controller walks in and out of it; a collider without a body never enters it.
    [Collection("Engine")]
    public class TriggerTests
    {
        [Fact]
        public void ControllerEntersAndLeavesTriggerZone()
        {
            var zoneObject = new GameObject("Zone");
            zoneObject.transform.position = new Vector3(5f, 0f, 0f);
            zoneObject.AddComponent<BoxCollider>().isTrigger = true;
            CollisionZone zone = zoneObject.AddComponent<CollisionZone>();
            var walker = new GameObject("Walker");
            walker.transform.position = new Vector3(2f, 0f, 0f);
            CharacterController controller = walker.AddComponent<CharacterController>();
            var wall = new GameObject("Wall");
            wall.transform.position = new Vector3(5f, 0f, 0f);
            wall.AddComponent<BoxCollider>();
            try
            {
                Player.Step();
                Assert.False(zone.IsObjectCollidingWith(walker));
                controller.Move(new Vector3(3f, 0f, 0f));
                Player.Step();
                Assert.True(zone.IsObjectCollidingWith(walker));
                Assert.False(zone.IsObjectCollidingWith(wall));
                controller.Move(new Vector3(-3f, 0f, 0f));
                Player.Step();
                Assert.False(zone.IsObjectCollidingWith(walker));
            }
            finally
            {
                Object.DestroyImmediate(zoneObject);
                Object.DestroyImmediate(walker);
                Object.DestroyImmediate(wall);
            }
        }

        // The cutscene trigger box (TRG_Cutscene) plays its cutscene once, when the player first walks in; another
        // walker's entry and the player's second entry start none.
        [Fact]
        public void CutsceneTriggerPlaysOnceForThePlayer()
        {
            var trigger = new GameObject("TRG_Cutscene");
            trigger.transform.position = new Vector3(5f, 0f, 0f);
            trigger.AddComponent<BoxCollider>().isTrigger = true;
            trigger.AddComponent<CutsceneTrigger>();
            trigger.AddComponent<Cutscene>().Timeline = new Timeline(new System.Collections.Generic.List<Keyframe> { new Keyframe(0f, 1f, new System.Collections.Generic.List<CutsceneAction>()) }, 1f);
            var other = new GameObject("Walker");
            other.transform.position = new Vector3(2f, 0f, 0f);
            CharacterController otherController = other.AddComponent<CharacterController>();
            var player = new GameObject("Player");
            player.tag = "Player";
            player.transform.position = new Vector3(2f, 0f, 0f);
            CharacterController playerController = player.AddComponent<CharacterController>();
            try
            {
                Player.Step();
                otherController.Move(new Vector3(3f, 0f, 0f));
                Player.Step();
                Assert.Empty(trigger.GetComponents<CutsceneController>());
                otherController.Move(new Vector3(-3f, 0f, 0f));
                Player.Step();
                playerController.Move(new Vector3(3f, 0f, 0f));
                Player.Step();
                playerController.Move(new Vector3(-3f, 0f, 0f));
                Player.Step();
                playerController.Move(new Vector3(3f, 0f, 0f));
                Player.Step();
                Assert.Single(trigger.GetComponents<CutsceneController>());
            }
            finally
            {
                Object.DestroyImmediate(trigger);
                Object.DestroyImmediate(other);
                Object.DestroyImmediate(player);
            }
        }

        // A cutscene's translate action, played over its keyframe's duration, brings the actor to its position as the
        // keyframe ends.
        [Fact]
        public void CutsceneTranslateReachesItsPositionAsTheKeyframeEnds()
        {
            var actor = new GameObject("Actor");
            actor.AddComponent<Cutscene>();   // the behaviour that runs the action's coroutine
            GameFlow.SceneObjects["Actor"] = actor;
            var action = new CutsceneAction("Actor", CutsceneActionTypes.ActionTypes.ActionTypeEnum.Translate) { Translate = new Translation(10f, 0f, 0f) };
            try
            {
                Player.Step();   // a frame has run, as before any cutscene
                action.PlayAction(1f, null);
                for (int i = 0; i < 40; i++) Player.Step();   // the keyframe's second and a few frames
                Assert.Equal(10f, actor.transform.position.x, 3);
            }
            finally
            {
                GameFlow.SceneObjects.Remove("Actor");
                Object.DestroyImmediate(actor);
            }
        }

        // A receiver hidden until triggered (TriggerReceiver.DisabledUntilTriggered) hides its meshes at start, also when
        // its activation effect, played by the object's ParticlesController, has no ParticleScript.
        [Fact]
        public void ReceiverHiddenUntilTriggeredHidesWithAPlainEffect()
        {
            var receiver = new GameObject("TRG_Door");
            var mesh = new GameObject("Mesh");
            mesh.transform.parent = receiver.transform;
            Renderer renderer = mesh.AddComponent<MeshRenderer>();
            var fx = new GameObject("FX_Door");
            receiver.AddComponent<ParticlesController>();
            TriggerReceiver trigger = receiver.AddComponent<TriggerReceiver>();
            trigger.ActivationFx = fx;
            trigger.DisabledUntilTriggered = true;
            try
            {
                Player.Step();
                Assert.False(renderer.enabled);
            }
            finally
            {
                Object.DestroyImmediate(receiver);
                Object.DestroyImmediate(fx);
            }
        }
    }
}
