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
    }
}
