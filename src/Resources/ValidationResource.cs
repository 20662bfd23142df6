namespace Sysato.Module.Sys.Api.Resources
{
    /// <summary>Messages of the validation attributes; {0} is the field's display name.</summary>
    public class ValidationResource
    {
        public static string RequiredInput => "请输入{0}";
    }
}
