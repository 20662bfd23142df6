namespace Sysato.Module.Sys.IntegratedMessages
{
    /// <summary>Asks the module to record a mail from a configured sender account.</summary>
    public class SendEmailIntegratedMessage
    {
        public string From { get; set; }
        public string To { get; set; }
        public string Cc { get; set; }
        public string Bcc { get; set; }
        public string ReplyTo { get; set; }
        public string Title { get; set; }
        public string Body { get; set; }
        public bool IsHtml { get; set; }
    }
}

namespace Sysato
{
    /// <summary>Resolves a system variable name to its value, or null when it does not know it.</summary>
    public interface ISystemVariableProvider
    {
        string Parse(string s);
    }
}
