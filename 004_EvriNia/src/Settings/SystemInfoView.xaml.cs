/*
 * Shows the view model's SystemInfo text in a FlowDocument viewer. The text is turned into bold
 * runs, line breaks and clickable links, and the document is rebuilt when the data context or that
 * property changes. Two XAML hyperlinks copy the whole document to the clipboard and open proxy
 * settings through the view model.
 */
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Navigation;
using EvriNia.Helper;

namespace EvriNia.Settings
{
	/// <summary>
	/// Interaction logic for SystemInfoView.xaml
	/// </summary>
	public partial class SystemInfoView : UserControl
	{
		public SystemInfoView()
		{
			InitializeComponent();
			// Rebuilds on every DataContext change and, when the new context is a
			// SystemInfoViewModel, again whenever its SystemInfo property changes.
			DataContextChanged += (s, e) =>
			{
				if (ViewModel != null)
					ViewModel.PropertyChanged += (o, a) => { if (a.PropertyName == nameof(SystemInfoViewModel.SystemInfo)) ShowSystemInfo(); };
				ShowSystemInfo();
			};
		}

		// The view model's markup: <b>bold</b>, <br> line breaks and <a href="target">links</a>.
		private void ShowSystemInfo()
		{
			var paragraph = new Paragraph();
			// Alternatives, in order: bold, <br> with its trailing newline, anchor, plain text,
			// and a lone "<" kept as text. For example, A<b>B</b><br><a href="x">C</a> yields Run
			// A, Bold B, a LineBreak and a Hyperlink C that opens x. Singleline lets bold and link
			// text span newlines.
			foreach (Match m in Regex.Matches(ViewModel?.SystemInfo ?? "", "<b>(.*?)</b>|<br>(\\r?\\n)?|<a href=\"(.*?)\">(.*?)</a>|[^<]+|<", RegexOptions.Singleline))
			{
				if (m.Groups[1].Success)
					paragraph.Inlines.Add(new Bold(new Run(m.Groups[1].Value)));
				else if (m.Value.StartsWith("<br>"))
					paragraph.Inlines.Add(new LineBreak());
				else if (m.Groups[3].Success)
				{
					string target = m.Groups[3].Value;
					var link = new Hyperlink(new Run(m.Groups[4].Value));
					link.Click += (s, e) => OpenUriHelper.Open(target);
					paragraph.Inlines.Add(link);
				}
				else
					paragraph.Inlines.Add(new Run(m.Value));
			}
			fdsvSystemInfo.Document = new FlowDocument(paragraph);
		}

		private SystemInfoViewModel ViewModel { get { return this.DataContext as SystemInfoViewModel; } }

		private void CopyClipboard_RequestNavigate(object sender, RequestNavigateEventArgs e)
		{
			// Copy acts on the selection SelectAll just made, so the order matters.
			ExecuteRoutedCommand(ApplicationCommands.SelectAll, fdsvSystemInfo);
			ExecuteRoutedCommand(ApplicationCommands.Copy, fdsvSystemInfo);
			ExecuteRoutedCommand(EditingCommands.SelectToDocumentStart, fdsvSystemInfo);
		}

		private void ExecuteRoutedCommand(RoutedCommand command, IInputElement target)
		{
			// Commands the viewer cannot run in its current state are skipped.
			if (command.CanExecute(null, target))
				command.Execute(null, target);
		}

		private void ProxySettings_RequestNavigate(object sender, RequestNavigateEventArgs e)
		{
			ViewModel.OpenSystemProxySettings();
		}
	}
}
