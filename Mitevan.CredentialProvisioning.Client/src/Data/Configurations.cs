namespace Mitevan.CredentialProvisioning.Client.Data
{
    using Mitevan.CredentialProvisioning.Client.Properties;

    using System.ComponentModel.DataAnnotations;

    /// <summary>
    /// Represents the task to execute on credential production failure.
    /// </summary>
    public enum OnCredentialFailure
    {
        /// <summary>
        /// The user is asked to choose an action.
        /// </summary>
        [Display(Name = nameof(Resources.OnFailureAsk), ResourceType = typeof(Resources))]
        Ask,

        /// <summary>
        /// The failure is ignored and another credential production is started.
        /// </summary>
        [Display(Name = nameof(Resources.OnFailureIgnore), ResourceType = typeof(Resources))]
        Ignore,

        /// <summary>
        /// The current production set is marked as failed and another credential production is started.
        /// </summary>
        [Display(Name = nameof(Resources.OnFailureFailProductionSet), ResourceType = typeof(Resources))]
        FailProductionSet,

        /// <summary>
        /// The credential production is stopped.
        /// </summary>
        [Display(Name = nameof(Resources.OnFailureStop), ResourceType = typeof(Resources))]
        Stop
    }

    /// <summary>
    /// Represents the task to execute on fragment failure.
    /// </summary>
    public enum OnFragmentFailure
    {
        /// <summary>
        /// The user is asked to choose an action.
        /// </summary>
        [Display(Name = nameof(Resources.OnFailureAsk), ResourceType = typeof(Resources))]
        Ask,

        /// <summary>
        /// The failure is ignored.
        /// </summary>
        [Display(Name = nameof(Resources.OnFailureIgnore), ResourceType = typeof(Resources))]
        Ignore,

        /// <summary>
        /// The retry on failure is executed.
        /// </summary>
        [Display(Name = nameof(Resources.RetryOnFailure), ResourceType = typeof(Resources))]
        Retry,

        /// <summary>
        /// The failure of the fragment causes the failure of the credential.
        /// </summary>
        [Display(Name = nameof(Resources.FailCredentialOnFailure), ResourceType = typeof(Resources))]
        FailCredential
    }

    /// <summary>
    /// Represents the visual notification types.
    /// </summary>
    public enum VisualNotificationType
    {
        /// <summary>
        /// No notification.
        /// </summary>
        None,

        /// <summary>
        /// Represents a success notification.
        /// </summary>
        Success,

        /// <summary>
        /// Represents an important success notification.
        /// </summary>
        ImportantSuccess,

        /// <summary>
        /// Represents a failure notification.
        /// </summary>
        Failure,

        /// <summary>
        /// Represents an important failure notification.
        /// </summary>
        ImportantFailure,

        /// <summary>
        /// Represents a highlight notification.
        /// </summary>
        Highlight
    }
}
