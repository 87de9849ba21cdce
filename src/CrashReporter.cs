/*
 * Collects a crash report from the application's data folder and mails it. On construction it
 * loads the XML report and shows its raw text in the window's information box. ConfirmAndSend
 * fills an embedded HTML template from the window's title, email and notes fields, attaches the
 * report, the output log and, when the checkbox is ticked, the screenshot, then sends it over SMTP
 * and closes the window. Because the constructor writes to the window's controls, it must run
 * after those controls are initialized.
 */
using System;
using System.Web.UI.WebControls;
using System.IO;
using System.Xml;
using System.Net.Mail;
using System.Net.Mime;
using System.Windows;
using System.Net;
using System.Web.UI;
using System.Collections.Specialized;

namespace AlteRen
{
  public class CrashReporter
  {
    /// <summary>
    /// The window whose fields supply the mail content and which is closed once sending ends.
    /// </summary>
    private MainWindow instance;
    /// <summary>
    /// Stays an empty document when loading fails, because the load exception is swallowed.
    /// </summary>
    private XmlDocument file;
    /// <summary>
    /// All three paths start at the application base directory, so the data folder is found next to
    /// the executable rather than in the current working directory.
    /// </summary>
    private string reportPath = AppDomain.CurrentDomain.BaseDirectory + "/data/crash_report.xml";
    private string outputPath = AppDomain.CurrentDomain.BaseDirectory + "/data/output_log.txt";
    private string screenPath = AppDomain.CurrentDomain.BaseDirectory + "/data/screenshot.png";

    public CrashReporter(MainWindow mw)
    {
      instance = mw;
      LoadFile();
      LoadInfo();
    }

    public void LoadFile()
    {
      file = new XmlDocument();
      try
      {
        // A missing file or malformed XML is ignored here, which leaves file empty.
        file.Load(reportPath);
      }
      catch { }
    }

    public void LoadInfo()
    {
      try
      {
        // Shows the raw text rather than the parsed document, so a malformed report still appears,
        // while any read failure shows the notice instead.
        instance.InformationText.AppendText(File.ReadAllText(reportPath));
      }
      catch
      {
        instance.InformationText.AppendText("File not found!");
      }
    }

    /// <summary>
    /// Each attachment is optional. A missing report, log or requested screenshot shows a notice
    /// but the mail is still sent without it. The window is always closed at the end, even when
    /// sending fails.
    /// </summary>
    public void ConfirmAndSend()
    {
      SmtpClient client = new SmtpClient();
      // Port 587 with EnableSsl upgrades the connection with STARTTLS.
      client.Port = 587;
      client.EnableSsl = true;
      client.DeliveryMethod = SmtpDeliveryMethod.Network;
      client.UseDefaultCredentials = false;
      client.Credentials = new NetworkCredential("SMTP_USERNAME", "SMTP_PASSWORD");
      client.Host = "smtp.sendgrid.net";

      MailDefinition mailDefinition = new MailDefinition();
      mailDefinition.From = "support@reporter.example";
      mailDefinition.IsBodyHtml = true;
      mailDefinition.Subject = "Crash Report";

      ListDictionary replacements = new ListDictionary();
      // CreateMailMessage replaces each key literally in the template body, so every "<%Title%>"
      // becomes the title field's text.
      replacements.Add("<%Title%>", instance.ReportTitleField.Text);
      replacements.Add("<%UserEmail%>", instance.EmailField.Text);
      replacements.Add("<%More%>", instance.MoreField.Text);
      replacements.Add("<%Message%>", "An error occured on Windows. Here is some information about it to fix.\nUser defines if he or she wants to include the screenshot.\nXML info is included by default.");
      string body = Properties.Resources.email;

      // CreateMailMessage needs an owner control, and a fresh Control meets that need.
      MailMessage message = mailDefinition.CreateMailMessage("crash.reports@mail.example", replacements, body, new Control());

      // Adding attachments
      try
      {
        // The Attachment constructor opens the file, so a missing file throws before anything is
        // added to the message.
        Attachment reportFile = new Attachment(reportPath, "text/xml");
        ContentDisposition disposition = reportFile.ContentDisposition;
        // Sets the name that recipients see in place of the file's name on disk.
        disposition.FileName = "report";
        disposition.CreationDate = File.GetCreationTime(reportPath);
        disposition.ModificationDate = File.GetLastWriteTime(reportPath);
        disposition.ReadDate = File.GetLastAccessTime(reportPath);
        message.Attachments.Add(reportFile);
      }
      catch
      {
        MessageBox.Show("Report info does not exist!\nNothing to send!", "Ooops", MessageBoxButton.OK, MessageBoxImage.Information);
      }

      try
      {
        Attachment logFile = new Attachment(outputPath, "text/plain");
        ContentDisposition disposition = logFile.ContentDisposition;
        disposition.FileName = "loggs";
        disposition.CreationDate = File.GetCreationTime(outputPath);
        disposition.ModificationDate = File.GetLastWriteTime(outputPath);
        disposition.ReadDate = File.GetLastAccessTime(outputPath);
        message.Attachments.Add(logFile);
      }
      catch
      {
        MessageBox.Show("Report Logs do not exist!\nNothing to send!", "Ooops", MessageBoxButton.OK, MessageBoxImage.Information);
      }

      // IsChecked is a nullable bool, so comparing it to true treats the indeterminate state as
      // unchecked.
      if (instance.screenshotCheckbox.IsChecked == true)
      {
        try
        {
          Attachment screenFile = new Attachment(screenPath, "image/png");
          ContentDisposition disposition = screenFile.ContentDisposition;
          disposition.FileName = "screenshot";
          disposition.CreationDate = File.GetCreationTime(screenPath);
          disposition.ModificationDate = File.GetLastWriteTime(screenPath);
          disposition.ReadDate = File.GetLastAccessTime(screenPath);
          message.Attachments.Add(screenFile);
        }
        catch
        {
          MessageBox.Show("Screenshot does not exist!\nIt is not sent!", "Ooops", MessageBoxButton.OK, MessageBoxImage.Information);
        }
      }

      // Send Mail
      try
      {
        // Sending is synchronous and blocks the UI thread until the server answers or fails.
        client.Send(message);
        MessageBox.Show("Your report has been sent to our team!", "Success!", MessageBoxButton.OK, MessageBoxImage.Information);
      }
      catch (Exception ex)
      {
        MessageBox.Show("Something realy bad happened! \t\n" + ex.ToString(), "Error!", MessageBoxButton.OK, MessageBoxImage.Error);
      }

      // Disposing the message also disposes its attachments, which releases the attached files.
      message.Dispose();
      client.Dispose();
      instance.Close();
    }
  }
}
