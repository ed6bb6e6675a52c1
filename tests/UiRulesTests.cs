/*
 * Tests check the behaviour of the shared UI models and view models directly, with no window.
 * FilenameModel builds an export file name from the parts chosen on it, and its clock can be
 * replaced. FilenameViewModel passes edits through to that model and raises change events. A small
 * Ribbon subclass records what the abstract ribbon view model hands to ExportExecuted, so export
 * parameters and the notification list can be checked. Paging and a timed animation are tested on
 * their own.
 */
using System;
using Keysight.BenchVue.Common.TypeSystem;
using Keysight.BenchVue.Common.UI.Controls;
using Keysight.BenchVue.Common.UI.ErrorManager;
using Keysight.BenchVue.Common.UI.ViewModels;
using Xunit;

namespace Keysight.BenchVue.Tests
{
    public class UiRulesTests
    {
        [Fact]
        public void ExportFileNameJoinsTheChosenParts()
        {
            // A fixed clock makes the date and time parts predictable: 2024-05-06 07:08:09 gives
            // "20240506" and "070809".
            var name = new FilenameModel { Clock = () => new DateTime(2024, 5, 6, 7, 8, 9) };
            Assert.Equal("Datalog", name.Filename);
            name.TestName = "Run";
            name.IncludeDate = true;
            name.IncludeTime = true;
            name.IncludeTestNumber = true;
            // One increment sets the test number to 1, which the expected name shows padded to
            // "001".
            name.IncrementTestNumber();
            Assert.Equal("Run_20240506_070809_001", name.Filename);
        }

        [Fact]
        public void NewTestNameAsksForAFreshNumberAndTheDialogHearsEdits()
        {
            var name = new FilenameModel();
            var view = new FilenameViewModel(name);
            int numberRequests = 0, edits = 0;
            name.LastNumberNeededNotifyChanged += (s, e) => numberRequests++;
            view.ExplicitNotifyChanged += (s, e) => edits++;
            // Turning the date off counts as one edit but asks for no fresh number, while a new
            // test name counts as the second edit and as the one request.
            view.IncludeDate = false;
            Assert.Equal(0, numberRequests);
            view.TestName = "Bench";
            Assert.Equal(1, numberRequests);
            Assert.Equal(2, edits);
            Assert.Equal("Bench", name.Filename);
        }

        [Fact]
        public void RibbonExportParameterNamesTypeAndDestination()
        {
            var ribbon = new Ribbon();
            // The part before the underscore picks the type and the part after it picks the
            // destination.
            ribbon.HandleDoExportCommandCommand("Data_HDF5");
            Assert.Equal(BenchInteropExportOptions.Data, ribbon.Type);
            Assert.Equal(BenchInteropExportTargets.HDF5, ribbon.Target);
            ribbon.HandleDoExportCommandCommand("cancel");
            Assert.Equal(BenchInteropExportOptions.None, ribbon.Type);
            Assert.Equal(BenchInteropExportTargets.None, ribbon.Target);
            // A parameter with no second part is expected to throw rather than to fall back to
            // None.
            Assert.Throws<IndexOutOfRangeException>(() => ribbon.HandleDoExportCommandCommand("screenshot"));
        }

        [Fact]
        public void RibbonNotificationsAreNewestFirstCappedAndFiltered()
        {
            var ribbon = new Ribbon();
            // The warning filter is toggled before any notifications arrive, so it applies to
            // every one added after it.
            ribbon.HandleToggleFilterCommand("Warnings");
            for (int i = 0; i < 120; i++)
                ribbon.AddNotification(new NotificationMessageModel("tag", CommonErrorSeverity.Message, "m" + i));
            ribbon.AddNotification(new NotificationMessageModel("tag", CommonErrorSeverity.Warning, "w"));
            // There are 121 notifications in all: 120 messages and one warning, and the list keeps
            // only 99.
            Assert.Equal(99, ribbon.NotificationsList.Count);
            Assert.Equal("w", ribbon.NotificationsList[0].Message);
            // The newest entry comes first, and it is hidden because the toggled filter matches
            // warnings.
            Assert.False(ribbon.NotificationsList[0].IsVisible);
            Assert.True(ribbon.NotificationsList[1].IsVisible);
            Assert.True(ribbon.NotificationsAvailable);
        }

        [Fact]
        public void RemovingFromTheSecondPageRemovesThatItem()
        {
            // Page 1 shows items 10 to 19, so RemoveAt(0) removes item 10 and the page then shows
            // 11 to 20.
            var paged = new PagedObservableCollection<int>(System.Linq.Enumerable.Range(0, 25)) { PageSize = 10, CurrentPage = 1 };
            paged.RemoveAt(0);
            Assert.Equal(System.Linq.Enumerable.Range(11, 10), paged);
            paged.CurrentPage = 0;
            Assert.Equal(System.Linq.Enumerable.Range(0, 10), paged);
        }

        [Fact]
        public void TimedAnimationStopsAtItsTarget()
        {
            var animator = new CodeBehindAnimator(100, 0) { Duration = 60 };
            var done = new System.Threading.ManualResetEventSlim();
            animator.AnimationComplete += (s, e) => done.Set();
            animator.Start();
            bool finished = done.Wait(2000);
            // The animator is cancelled before the asserts run, so it stops even when the wait
            // times out.
            animator.TryCancel();
            Assert.True(finished);
            Assert.Equal(100, animator.CurrentValue, 6);
        }

        /// <summary>
        /// Every other abstract member is given an empty override only so that the ribbon can be
        /// constructed.
        /// </summary>
        private class Ribbon : CommonBottomRibbonViewModel
        {
            public BenchInteropExportOptions Type;
            public BenchInteropExportTargets Target;
            public override void ExportExecuted(BenchInteropExportOptions exportType, BenchInteropExportTargets exportDestination) { Type = exportType; Target = exportDestination; }
            public override void HandleAboutBoxCommand() { }
            public override void NotificationClicked() { }
            public override void PauseInstrumentCommunicationClicked() { }
            public override void LoadStateClicked() { }
            public override void SaveStateClicked() { }
            public override void ToggleMobileClicked() { }
            public override void ExportOpenClicked() { }
            public override void PlayPauseClicked() { }
            public override void ClearNotificationsClicked() { }
        }
    }
}
