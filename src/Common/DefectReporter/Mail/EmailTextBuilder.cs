/*
 * Builds the intro paragraph of a defect-report email from one of three localized strings looked
 * up through DefectReporterStringProvider. The feedback flag takes precedence over the screenshot
 * flag.
 */
using System.Text;
using Keysight.BenchVue.Common.DefectReporter.Core;
using Keysight.BenchVue.Common.DefectReporter.Extensions;
using Keysight.BenchVue.Common.DefectReporter.Resources;

namespace Keysight.BenchVue.Common.DefectReporter.Mail
{
    internal class EmailTextBuilder : Disposable
    {
        public string CreateIntro(bool takeScreenshot, bool isForFeedback = false)
        {
            // When isForFeedback is true, takeScreenshot is ignored.
            if (isForFeedback)
            {
                var feedbackIntro = new StringBuilder();
                feedbackIntro.AppendLine(DefectReporterStringProvider.Instance.AppStringProvider.GetString("STR_EmailMessageForFeedback"));

                feedbackIntro.AppendLine();

                return feedbackIntro.ToString();
            }

            if (takeScreenshot)
            {
                var screenshotIntro = new StringBuilder();
                screenshotIntro.AppendLine(DefectReporterStringProvider.Instance.AppStringProvider.GetString("STR_EmailMessageWithScreenshot"));

                screenshotIntro.AppendLine();

                return screenshotIntro.ToString();
            }
            else
            {
                // Unlike the other two branches, this intro has no extra blank line after it, so
                // text appended to it starts on the very next line.
                var noScreenshotIntro = new StringBuilder();
                noScreenshotIntro.AppendLine(DefectReporterStringProvider.Instance.AppStringProvider.GetString("STR_EmailMessageWithoutScreenshot"));

                return noScreenshotIntro.ToString();
            }
        }
    }
}
