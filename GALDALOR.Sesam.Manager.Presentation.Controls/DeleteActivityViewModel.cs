/*
 * Builds the confirmation text for deleting one activity. It also adds an optional red warning
 * when the activity's workspace is shared with other activities or lies outside its job's
 * workspace. Everything is computed once in the constructor, and DeleteFolder starts as true only
 * when neither warning applies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Documents;
using System.Windows.Media;
using GALDALOR.Sesam.Manager.Presentation.Core;

namespace GALDALOR.Sesam.Manager.Presentation.Controls {
	public class DeleteActivityViewModel: ViewModelBase {
        public string ActivityName { get; private set; }

        public string Message { get; set; }

        public IEnumerable<Inline> Warnings { get; private set; }

        public bool ShowWarning { get; private set; }

        public bool DeleteFolder { get; set; }

        public DeleteActivityViewModel(string title, string activityName, bool isWorkspaceOutside, params string[] sharedActivityNames) {
            Title = title;
            ActivityName = activityName;
            Message = string.Format("Are you sure you want to delete activity '{0}'?", activityName);

            var warnings = new List<Inline>();
            // A null or empty list of shared names counts as not shared, so no warning and no
            // index into the array follow.
            var hasShared = sharedActivityNames != null && sharedActivityNames.Any();
            if (hasShared || isWorkspaceOutside) {
                var sb = new System.Text.StringBuilder();
                sb.AppendLine();
                if (hasShared) {
                    var msg = new System.Text.StringBuilder();
                    // With several names, all but the last are quoted and joined, then " and "
                    // comes before the last; A, B, C gives 'A','B' and 'C', while a single name A
                    // gives just 'A'.
                    if (sharedActivityNames.Count() > 1) {
                        msg.Append("'");
                        msg.Append(string.Join("','", sharedActivityNames.Take(sharedActivityNames.Count() - 1)));
                        msg.Append("' and ");
                    }
                    msg.Append(string.Format("'{0}'", sharedActivityNames[sharedActivityNames.Count() - 1]));
                    sb.AppendLine(string.Format("Its workspace is shared with {0}.", msg.ToString()));
                }
                if (isWorkspaceOutside) {
                    sb.AppendLine("Its workspace is located outside its job's workspace.");
                }
                // Both warning sentences share one red Run, and the leading AppendLine starts the
                // warning on a new line below the message.
                var run = new Run(sb.ToString()) { Foreground = Brushes.Red };
                warnings.Add(run);
            }

            Warnings = warnings;
            ShowWarning = warnings.Any();
            DeleteFolder = !hasShared && !isWorkspaceOutside;
        }
	}
}
