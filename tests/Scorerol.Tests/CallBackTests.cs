using System.Collections.Generic;
using Scorerol.service.generalStatus;
using Scorerol.ui.common.callBack;
using Xunit;
using CallBackFunc = Scorerol.ui.common.callBack.VisualCallBackManager.CallBackFunc;
using Keys = Scorerol.ui.common.callBack.VisualCallBackManager.Keys;

namespace Scorerol.Tests
{
    /// <summary>
    /// How services and panels tell the views to redraw.
    /// </summary>
    public class CallBackTests : TestApp
    {
        private readonly List<string> calls = new List<string>();

        private void refreshTrackType()
        {
            calls.Add("trackType");
        }

        [Fact]
        public void SelectingATrackReachesTheViewsUntilTheirPanelIsDisposed()
        {
            VisualCallBackManager.Add(Keys.RefreshTrackType, refreshTrackType);
            GeneralStatusService.SetSelectedTrackNumber(3);
            // A panel's Dispose removes its callback with a new delegate of the same method.
            VisualCallBackManager.Remove(Keys.RefreshTrackType, new CallBackFunc(refreshTrackType));
            GeneralStatusService.SetSelectedTrackNumber(4);

            Assert.Equal(new[] { "trackType" }, calls);
        }

        [Fact]
        public void CallbacksRunInTheirOrderAndMaySwapCallbacksWhileRunning()
        {
            // As MainScore.RefreshEditMode disposes its helper and makes the next one, which
            // register under RefreshScore, while RefreshEditMode runs.
            CallBackFunc next = () => calls.Add("next");
            CallBackFunc first = null;
            first = () =>
            {
                calls.Add("first");
                VisualCallBackManager.Remove(Keys.RefreshEditMode, first);
                VisualCallBackManager.Add(Keys.RefreshEditMode, next);
            };
            CallBackFunc second = () => calls.Add("second");
            VisualCallBackManager.Add(Keys.RefreshEditMode, first);
            VisualCallBackManager.Add(Keys.RefreshEditMode, second);

            GeneralStatusService.SetIsEditing(true);
            GeneralStatusService.SetIsEditing(false);
            VisualCallBackManager.Remove(Keys.RefreshEditMode, second);
            VisualCallBackManager.Remove(Keys.RefreshEditMode, next);

            Assert.Equal(new[] { "first", "second", "second", "next" }, calls);
        }
    }
}
