/*
 * Checks that settings and per-job data persist and notify. Options are read back by a new
 * OptionsService, and recent jobs with pinning and removal by new RecentJobsProvider instances. It
 * also covers comments saved in the workflow file, attachments copied and listed across a reopen,
 * and the message list filled by a property change and cleared by type. Newly constructed services
 * over the container's preferences represent the next program start. Because the whole collection
 * shares the fixture's container, tests restore the options, subscriptions and dialog answers they
 * change.
 */
using System;
using System.IO;
using System.Linq;
using GALDALOR.Sesam.Manager.Common;
using GALDALOR.Sesam.Manager.Model;
using GALDALOR.Sesam.Manager.Model.Activities;
using GALDALOR.Sesam.Manager.Model.Messages;
using Xunit;

namespace GALDALOR.Sesam.Manager.Tests.Model
{
    /// <summary>Options, recent jobs, job comments, attachments and the message list.</summary>
    [Collection("Model")]
    public class SettingsTests
    {
        private readonly ModelFixture _fixture;

        public SettingsTests(ModelFixture fixture)
        {
            _fixture = fixture;
        }

        /// <summary>
        /// Saving before closing makes OpenJob by name read the current state from disk. It returns
        /// a new Job object, which callers use from then on.
        /// </summary>
        private Job Reopen(Job job)
        {
            _fixture.JobManager.SaveJob(job);
            _fixture.JobManager.CloseJob(job.Uid);
            return _fixture.JobManager.OpenJob(job.Name);
        }

        [Fact]
        public void SavedOptionsAreReadAtTheNextStart()
        {
            var service = _fixture.Resolve<IOptionsService>();
            var saved = service.Retrieve();
            var options = (Options)saved.Clone();
            // The count and the flag are changed relative to their current values, so reading them
            // back shows they were stored.
            options.ShowRecentJobsCount = saved.ShowRecentJobsCount + 1;
            options.LoggingCommands = !saved.LoggingCommands;
            options.Length = Length.mm;
            options.DefaultProgramVersion = VersionType.LatestInAVM;
            var published = 0;
            // Saving must publish exactly one RecentJobsChangedMessage, counted here. The finally
            // block removes the subscription and restores the old options whatever the outcome.
            var token = _fixture.Resolve<IEventAggregator>().Subscribe<RecentJobsChangedMessage>(m => published++, true);
            try
            {
                service.Save(options);
                // A new OptionsService over the same preferences reads what a later start would.
                // RootWorkspace must be unchanged, since it was not edited.
                var read = new OptionsService(_fixture.Resolve<IApplicationPreferences>(), _fixture.Resolve<IEventAggregator>()).Retrieve();

                Assert.Equal(1, published);
                Assert.Equal(new object[] { saved.RootWorkspace, options.ShowRecentJobsCount, options.LoggingCommands, Length.mm, VersionType.LatestInAVM },
                             new object[] { read.RootWorkspace, read.ShowRecentJobsCount, read.LoggingCommands, read.Length, read.DefaultProgramVersion });
            }
            finally
            {
                _fixture.Resolve<IEventAggregator>().Unsubscribe(token);
                service.Save(saved);
            }
        }

        [Fact]
        public void SavedJobsAreRecentPinnedOnesComeFirstAndRemovedOnesGo()
        {
            var pinned = _fixture.CreateJob();
            _fixture.JobManager.SaveJob(pinned);
            var later = _fixture.CreateJob();
            _fixture.JobManager.SaveJob(later);
            var provider = _fixture.Resolve<IRecentJobsProvider>();
            Func<IRecentJobsProvider> restart = () => new RecentJobsProvider(_fixture.Resolve<IApplicationPreferences>(), _fixture.Resolve<IOptionsService>(), _fixture.Resolve<IEventAggregator>());

            // Before any pinning, the most recently saved job comes first.
            Assert.Equal(later.Uid, provider.FindRecentJobs().First().Id);
            // After pinning, a new provider must list the earlier job first, showing that the pin
            // was stored and ranks above recency.
            provider.ToggleRecentJobPinStatus(pinned.Uid);
            var item = restart().FindRecentJobs().First();
            Assert.Equal(new object[] { pinned.Uid, true, pinned.WorkflowFile }, new object[] { item.Id, item.IsPinned, item.WorkflowFile });

            // Removal goes through the first provider and is checked with new ones; the other job
            // must still be there.
            provider.RemoveRecentJob(pinned.Uid);
            Assert.Null(restart().GetRecentJob(pinned.Uid));
            Assert.NotNull(restart().GetRecentJob(later.Uid));
        }

        [Fact]
        public void SubmittedCommentsAreSavedWithTheJob()
        {
            var job = _fixture.CreateJob();
            Job changed = null;
            // The handler captures the job from JobCommentsChangedMessage. It is unsubscribed
            // right after the assignment, so only a message published during the setter counts.
            var token = _fixture.Resolve<IEventAggregator>().Subscribe<JobCommentsChangedMessage>(m => changed = m.Job, true);

            job.Comments = "Checked by QA";
            _fixture.Resolve<IEventAggregator>().Unsubscribe(token);

            Assert.Same(job, changed);
            _fixture.JobManager.SaveJob(job);
            Assert.Contains("<Comments>Checked by QA</Comments>", File.ReadAllText(job.WorkflowFile));
        }

        [Fact]
        public void AnAttachmentIsCopiedIntoTheActivityWorkspaceAndListedInTheJobFile()
        {
            var job = _fixture.CreateJob();
            var sestra = _fixture.AddActivity<SestraActivity>(job, "SestraActivity1");
            // The source lies in a new folder under Root, outside the job, so copying must bring
            // it into the activity workspace.
            var source = Path.Combine(Directory.CreateDirectory(Path.Combine(_fixture.Root, Guid.NewGuid().ToString("N"))).FullName, "loads.txt");
            File.WriteAllText(source, "new");
            var local = Path.Combine(sestra.Workspace, "loads.txt");

            sestra.Attachments.Add(source);
            // After the copy, Attachments holds the local path in place of the source, as the next
            // assertion shows.
            Assert.True(sestra.CopyAttachmentTo(source, local));

            Assert.Equal("new", File.ReadAllText(local));
            Assert.Equal(new[] { local }, sestra.Attachments.ToArray());
            var reopened = (SestraActivity)Reopen(job).Activities.Single();
            Assert.Contains("loads.txt", File.ReadAllText(job.WorkflowFile));
            Assert.Equal(new[] { local }, reopened.Attachments.ToArray());

            // In the second round the local file differs and the overwrite prompt answers No. The
            // copy is refused, the local file keeps "old", and the source entry stays after the
            // local one.
            File.WriteAllText(local, "old");
            reopened.Attachments.Add(source);
            _fixture.OverwriteDialog.Answer = KeepDialogResult.No;
            try
            {
                Assert.False(reopened.CopyAttachmentTo(source, local));
            }
            finally
            {
                // Restored to Yes so later tests get the default answer.
                _fixture.OverwriteDialog.Answer = KeepDialogResult.Yes;
            }
            Assert.Equal("old", File.ReadAllText(local));
            Assert.Equal(new[] { local, source }, reopened.Attachments.ToArray());
        }

        [Fact]
        public void TheModelsMessagesAreListedAndClearedByTypeAndAll()
        {
            var job = _fixture.CreateJob();
            var genie = _fixture.AddActivity<GeniEActivity>(job, "GeniEActivity1");
            var messages = _fixture.Resolve<IMessageListCache>();
            var activate = false;
            // The flag is OR-ed across messages, so any change message for this job that asks for
            // activation sets it.
            var token = _fixture.Resolve<IEventAggregator>().Subscribe<MessageListChangedMessage>(m => activate |= m.Id == job.Uid && m.NeedActivate, true);
            // Clearing first leaves only the messages caused by the assignment below.
            messages.ClearMessage(job.Uid);

            // A missing input file must post a warning naming it plus a plain message, both with
            // the activity name as Source.
            genie.CmdInputFile = "missing.js";
            _fixture.Resolve<IEventAggregator>().Unsubscribe(token);

            Assert.True(activate);
            var listed = messages.GetMessages(job.Uid).ToList();
            Assert.Contains(listed, m => m.Type == MessageType.Warning && m.Description.Contains("missing.js") && m.Source == "GeniEActivity1");
            Assert.Contains(listed, m => m.Type == MessageType.Message && m.Source == "GeniEActivity1");
            // Clearing by type removes only the warnings; clearing with no type then removes the
            // rest.
            messages.ClearMessage(job.Uid, MessageType.Warning);
            Assert.All(messages.GetMessages(job.Uid), m => Assert.Equal(MessageType.Message, m.Type));
            messages.ClearMessage(job.Uid);
            Assert.Empty(messages.GetMessages(job.Uid));
        }
    }
}
