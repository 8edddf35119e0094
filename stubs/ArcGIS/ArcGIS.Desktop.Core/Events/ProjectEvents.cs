// Stands in for ArcGIS.Desktop.Core.Events of the ArcGIS Pro SDK: the project opened and closing events that Project raises.
using System;
using System.Threading.Tasks;
using ArcGIS.Core.Events;

namespace ArcGIS.Desktop.Core.Events
{
    public enum ProjectOpenMode
    {
        NewProject,
        ExistingProject,
    }

    public class ProjectEventArgs : EventArgs
    {
        internal ProjectEventArgs(Project project, ProjectOpenMode openMode)
        {
            Project = project;
            ProjectOpenMode = openMode;
        }

        public Project Project { get; }

        public ProjectOpenMode ProjectOpenMode { get; }
    }

    public class ProjectClosingEventArgs : EventArgs
    {
        internal ProjectClosingEventArgs(Project project)
        {
            Project = project;
        }

        public Project Project { get; }

        /// <summary>Set by a subscriber to keep the project open.</summary>
        public bool Cancel { get; set; }
    }

    /// <summary>Raised after a project was created or opened and became Project.Current.</summary>
    public static class ProjectOpenedAsyncEvent
    {
        private static readonly AsyncSubscribers<ProjectEventArgs> Subscribers = new AsyncSubscribers<ProjectEventArgs>();

        public static SubscriptionToken Subscribe(Func<ProjectEventArgs, Task> action, bool keepSubscriberAlive = false) => Subscribers.Add(action);

        public static void Unsubscribe(SubscriptionToken token) => Subscribers.Remove(token);

        internal static Task PublishAsync(ProjectEventArgs args) => Subscribers.PublishAsync(args);
    }

    /// <summary>Raised before the current project is closed; a subscriber may cancel the closing.</summary>
    public static class ProjectClosingEvent
    {
        private static readonly AsyncSubscribers<ProjectClosingEventArgs> Subscribers = new AsyncSubscribers<ProjectClosingEventArgs>();

        public static SubscriptionToken Subscribe(Func<ProjectClosingEventArgs, Task> action, bool keepSubscriberAlive = false) => Subscribers.Add(action);

        public static void Unsubscribe(SubscriptionToken token) => Subscribers.Remove(token);

        internal static Task PublishAsync(ProjectClosingEventArgs args) => Subscribers.PublishAsync(args);
    }
}
