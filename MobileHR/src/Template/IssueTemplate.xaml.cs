/*
 * Frame that binds to an issue model and, when its retry button is clicked, awaits the model's
 * retry command.
 */
using MobileHR.Model;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MobileHR.Template
{
	public partial class IssueTemplate : Frame
	{
        private IssueModel issueModel;
		public IssueTemplate ()
		{
			InitializeComponent ();
		}

        public IssueTemplate(IssueModel issueModel)
        {
            this.issueModel = issueModel;
            BindingContext = issueModel;
			InitializeComponent();
        }

        async void Retry_Clicked(System.Object sender, System.EventArgs e)
        {
            // Retry is skipped when the command is null or the text exactly equals "No items
            // found"; any other text, including null, allows it.
            if (issueModel.RetryCommand != null && issueModel.Text != "No items found")
                await issueModel.RetryCommand();
        }
    }
}
