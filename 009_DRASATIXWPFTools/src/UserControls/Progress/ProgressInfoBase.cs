/*
 * Message classes that describe one progress update: each carries an Increment flag, and the
 * message subclasses add text plus a fixed Mode chosen by their constructor. Title, Action, Detail
 * and Error each pass their own ModeE value to the abstract base, so the type and its Mode always
 * agree.
 */
namespace DRASATIX.WPF.Tools.UserControls.Progress
{
    public class ProgressInfoBase
    {
        public bool Increment { get; set; } //wether the progressUi Progress value should be incremented
    }

    /// <summary>
    /// Adds nothing to the base, so an instance carries only the Increment flag.
    /// </summary>
    public class ProgressInfoCompleted : ProgressInfoBase
    {

    }

    public abstract class ProgressInfoMessage : ProgressInfoBase
    {
        public enum ModeE
        {
            Title,
            Action,
            Detail,
            Error,
            Completed
        }

        /// <summary>
        /// Get-only and assigned just once in the constructor, so the Mode of an instance cannot
        /// change after creation.
        /// </summary>
        public ModeE Mode { get; }

        public string Message { get; set; }


        public ProgressInfoMessage(ModeE mode)
        {
            Mode = mode;

        }


    }

    public class ProgressInfoTitle : ProgressInfoMessage
    {
        public ProgressInfoTitle() : base(ModeE.Title)
        {

        }
    }

    public class ProgressInfoAction : ProgressInfoMessage
    {
        public ProgressInfoAction() : base(ModeE.Action)
        {

        }
    }

    public class ProgressInfoDetail : ProgressInfoMessage
    {
        public ProgressInfoDetail() : base(ModeE.Detail)
        {

        }
    }

    public class ProgressInfoError : ProgressInfoMessage
    {
        public ProgressInfoError() : base(ModeE.Error)
        {

        }
    }
}
