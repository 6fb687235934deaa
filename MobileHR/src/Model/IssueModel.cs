/*
 * Presents an Issue for display. Its severity picks a translucent background colour and an icon
 * name, and the converter supplies the friendly text. A retry callback is offered only when one
 * was passed in and the text is not "No items found". Every value is derived from the stored issue
 * on each read.
 */
namespace MobileHR.Model
{
    using System;
    using System.Threading.Tasks;
    using Xamarin.Forms;
    using MobileHR.Data;
	using MobileHR.Data.Converter;

    public class IssueModel
    {
        private Issue issue;

        public Settings Settings => Settings.Current;

        public Color BackgroundColor
        {
            get
            {
                // The first hex pair is alpha, so errors are about 60% opaque (0x99) and the other
                // listed severities about 25% (0x40). Any unlisted severity is transparent.
                switch(issue.Severity)
                {
                    case IssueSeverity.Error:
                        return Color.FromHex("#99FF0000");
                    case IssueSeverity.Sick:
                        return Color.FromHex("#40FF3D3D");
                    case IssueSeverity.Warning:
                        return Color.FromHex("#40FBCA04");
                    case IssueSeverity.Information:
                        return Color.FromHex("#4011A8EE");
                    default:
                        return Color.Transparent;
                }
            }
        }

        public string? IssueIcon
        {
            get
            {
                // Sick shares the Error icon, and any unlisted severity falls back to Info.
                switch (issue.Severity)
                {
                    case IssueSeverity.Error:
                        return "Error";
                    case IssueSeverity.Sick:
                        return "Error";
                    case IssueSeverity.Warning:
                        return "Warning";
                    case IssueSeverity.Information:
                        return "Info";
                    default:
                        return "Info";
                }
            }
        }

        public string? Text => IssueConverter.FriendlyDescription(issue);

        public Func<Task>? RetryCommand { get; set; }

        public bool RetryVisible => RetryCommand != null && Text != "No items found";

        public IssueModel(Issue issue, Func<Task>? retryCommand = null)
        {
            this.issue = issue;
            this.RetryCommand = retryCommand;
        }
    }
}
