using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Game.Tests
{
    // A list's scroll bar (UIScrollbar in its window's group, as the achievements list holds it): a drag that holds the bar
    // follows the mouse past the bar's end, outside the group's clip, and stops at the bar's end; and the list's rows.
    [Collection("Engine")]
    public class ScrollbarDragTests
    {
        // The game flow's draw (GameFlowManager.OnGUI draws each master container).
        public class Draw : MonoBehaviour
        {
            public UIContainer Master;
            private void OnGUI() { Master.DrawContainer(); }
        }

        [Fact]
        public void ADragPastTheBarsLowerEndShowsTheListsEnd()
        {
            var window = new GameObject("ScrollWindow");
            var draw = new GameObject("GameFlowManager").AddComponent<Draw>();
            GUIDriver.Install();
            try
            {
                window.SetActive(false);
                ConfirmationWindowTests.Widget<UIContainer>(window).RenderWindow.WindowParams = new Rect(100, 100, 200, 200);
                var barObject = new GameObject("VerticalScrollBar");
                barObject.transform.parent = window.transform;
                UIScrollbar bar = ConfirmationWindowTests.Widget<UIScrollbar>(barObject);
                bar.RenderWindow.WindowParams = new Rect(188, 0, 12, 200);
                bar.Orientation = UIBase.Direction.Vertical;
                bar.MinValue = 100f;   // 0 at the top, 100 at the bottom, as the host's lists
                window.SetActive(true);
                draw.Master = window.GetComponent<UIContainer>();
                for (int frame = 0; frame < 3; frame++) Player.Step();
                float sx = Screen.width / 800f, sy = Screen.height / 600f;   // the 800 by 600 screen the UI draws in
                GUIDriver.QueueMouseDown(294 * sx, 110 * sy);
                GUIDriver.QueueMove(294 * sx, 350 * sy);   // below the bar and its window
                while (GUIDriver.Pending > 0) Player.Step();
                Player.Step();
                Assert.Equal(100f, bar.GetValue());
                GUIDriver.QueueMouseUp(294 * sx, 350 * sy);
                while (GUIDriver.Pending > 0) Player.Step();
            }
            finally
            {
                Player.FrameStartHook = Player.FrameEndHook = null;
                Player.GUIHook = null;
                Object.DestroyImmediate(draw.gameObject);
                Object.DestroyImmediate(window);
                Player.Step();
            }
        }

        // A list filled again right after it is cleared (UIItemListContainer's immediate overload) starts its rows at the top.
        [Fact]
        public void AListFilledRightAfterItsClearStartsAtTheTop()
        {
            var item = new GameObject("Row");
            var list = new GameObject("List");
            try
            {
                ConfirmationWindowTests.Widget<UIButton>(item).RenderWindow.WindowParams = new Rect(0, 0, 100, 20);
                UIItemListContainer container = ConfirmationWindowTests.Widget<UIItemListContainer>(list);
                container.ListItem = item;
                container.UpdateItemList(new[] { "a", "b" }, "OnRow", "", "");
                container.ClearItemList();
                container.UpdateItemList(new[] { "c", "d" }, "OnRow", "", "");
                Assert.Equal(new[] { 0f, 20f }, container.GetItemsList().ConvertAll(go => go.GetComponent<UIBaseComponent>().RenderWindow.WindowParams.y));
            }
            finally
            {
                Object.DestroyImmediate(list);
                Object.DestroyImmediate(item);
            }
        }
    }
}
