/*
 * Tests the zoom and horizontal scroll of the timing window. The horizontal scale sets the visible
 * span, and key presses, through TestApp.Press, move the left edge. The left edge is clamped at
 * the lead-in bar's start.
 */
using System.Windows.Input;
using Scorerol.service.generalStatus;
using Xunit;

namespace Scorerol.Tests
{
    /// <summary>
    /// Job 25: zoom and scroll of the timing window.
    /// </summary>
    public class ViewTests : TestApp
    {
        [Fact]
        public void ZoomNarrowsTheWindowAndKeysScrollItByAStep()
        {
            // Scale 3 gives 5760 × 0.8³ = 5760 × 0.512 = 2949.12 ticks.
            GeneralStatusService.SetHorizontalScale(3);
            Assert.Equal(5760 * 0.512, GeneralStatusService.GetTimingScope(), 6);

            // The view stops a lead-in bar before the song.
            GeneralStatusService.SetTimingLeft(-1000);
            // A left edge set earlier than -576 is clamped to -576.
            Assert.Equal(-576, GeneralStatusService.GetTimingLeft());

            Press(Key.D);
            Press(Key.Right);
            // After D and Right the left edge has moved right by one tenth of the span: -576 +
            // 294.912 = -281.088.
            Assert.Equal(-576 + 0.1 * 5760 * 0.512, GeneralStatusService.GetTimingLeft(), 6);
            Assert.Equal(GeneralStatusService.GetTimingLeft() + GeneralStatusService.GetTimingScope(), GeneralStatusService.GetTimingRight());
            Press(Key.A);
            Press(Key.Left);
            Press(Key.Left);
            // A and two Lefts would go past the start, so the left edge stops at -576 again.
            Assert.Equal(-576, GeneralStatusService.GetTimingLeft());

            GeneralStatusService.SetHorizontalScale(0);
            // Scale 0 brings back the full 5760-tick span.
            Assert.Equal(5760, GeneralStatusService.GetTimingScope());
        }
    }
}
