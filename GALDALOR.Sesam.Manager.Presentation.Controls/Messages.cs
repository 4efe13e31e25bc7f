using System;

namespace GALDALOR.Sesam.Manager.Presentation.Controls
{
    /// <summary>
    /// Published by a job's designer when the job's title (name or dirty mark) changes.
    /// </summary>
    public class JobTitleChangedMessage
    {
        public JobTitleChangedMessage(Guid id, string title)
        {
            Id = id;
            Title = title;
        }

        /// <summary>
        /// Subscribers use Id to tell which job the new title belongs to.
        /// </summary>
        public Guid Id { get; private set; }

        public string Title { get; private set; }
    }

    /// <summary>
    /// Published when a user-defined activity template has been saved.
    /// </summary>
    public class UserDefineActivityTemplateAddedMessage
    {
    }
}
