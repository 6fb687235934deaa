// Part of the phone stand-in: the alerts, action sheets and prompts the app has opened, as
// Android shows them (the newest on top), waiting for the phone's answer.
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms.Internals;

namespace AndroidHost
{
    public enum DialogKind
    {
        Alert,
        ActionSheet,
        Prompt
    }

    public sealed class Dialog
    {
        private readonly Action<string, string> answer;
        private readonly Action dismiss;

        internal Dialog(AlertArguments args)
        {
            Kind = DialogKind.Alert;
            Title = args.Title;
            Message = args.Message;
            Buttons = new[] { args.Cancel, args.Accept }.Where(b => b != null).ToList();
            answer = (button, text) => args.SetResult(button == args.Accept);
            dismiss = () => args.SetResult(false);
        }

        internal Dialog(ActionSheetArguments args)
        {
            Kind = DialogKind.ActionSheet;
            Title = args.Title;
            Buttons = (args.Buttons ?? Enumerable.Empty<string>()).Concat(new[] { args.Destruction, args.Cancel }).Where(b => b != null).ToList();
            answer = (button, text) => args.SetResult(button);
            dismiss = () => args.SetResult(null);
        }

        internal Dialog(PromptArguments args)
        {
            Kind = DialogKind.Prompt;
            Title = args.Title;
            Message = args.Message;
            Placeholder = args.Placeholder;
            Text = args.InitialValue;
            Buttons = new[] { args.Cancel, args.Accept }.Where(b => b != null).ToList();
            answer = (button, text) => args.SetResult(button == args.Accept ? text ?? args.InitialValue ?? string.Empty : null);
            dismiss = () => args.SetResult(null);
        }

        public DialogKind Kind { get; }
        public string Title { get; }
        public string Message { get; }
        public string Placeholder { get; }
        public string Text { get; }
        public IReadOnlyList<string> Buttons { get; }

        /// <summary>ALERT title: message [button] ...</summary>
        public override string ToString()
        {
            var parts = new List<string> { "ALERT " + Title + ":" };
            if (!string.IsNullOrEmpty(Message))
                parts.Add(Message);
            if (Kind == DialogKind.Prompt)
                parts.Add("<" + Placeholder + ": " + Text + ">");
            parts.AddRange(Buttons.Select(b => "[" + b + "]"));
            return string.Join(" ", parts);
        }

        internal void Answer(string button, string text)
        {
            Dialogs.Close(this);
            answer(button, text);
        }

        internal void Dismiss()
        {
            Dialogs.Close(this);
            dismiss();
        }
    }

    public static class Dialogs
    {
        private static readonly List<Dialog> Shown = new List<Dialog>();

        /// <summary>The dialogs on the screen, the top one last.</summary>
        public static IReadOnlyList<Dialog> Pending
        {
            get
            {
                lock (Shown)
                    return Shown.ToList();
            }
        }

        internal static void Open(Dialog dialog)
        {
            lock (Shown)
                Shown.Add(dialog);
            UiThread.NoteUserWait();
        }

        internal static void Close(Dialog dialog)
        {
            lock (Shown)
                Shown.Remove(dialog);
        }

        internal static void Clear()
        {
            lock (Shown)
                Shown.Clear();
        }
    }
}
