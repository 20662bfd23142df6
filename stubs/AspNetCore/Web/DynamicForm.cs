// Stand-in for the outside Sysato.AspNetCore.DynamicForm and Sysato.AspNetCore.DynamicForm.Controls namespaces: form and control attributes.
using System.Reflection;

namespace Sysato.AspNetCore.DynamicForm
{
    /// <summary>Marks a class as a dynamic form; without a name the class name is used.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class DynamicFormAttribute : Attribute
    {
        public DynamicFormAttribute()
        {
        }

        public DynamicFormAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; set; }

        public string Label { get; set; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class DynamicFormFieldAttribute : Attribute
    {
        /// <summary>Column span of the field, out of 24.</summary>
        public int Span { get; set; } = 24;
    }
}

namespace Sysato.AspNetCore.DynamicForm.Controls
{
    /// <summary>Base of the control attributes: a control type and its parameters.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public abstract class DynamicFormControlAttribute : Attribute
    {
        /// <summary>The class name without "Attribute", e.g. "RadioGroup".</summary>
        public virtual string ControlType
        {
            get
            {
                var name = GetType().Name;
                return name.EndsWith("Attribute") ? name[..^"Attribute".Length] : name;
            }
        }

        /// <summary>The public instance properties except TypeId and ControlType, with camelCase keys.</summary>
        public Dictionary<string, object> GetControlParams()
        {
            return GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.Name != nameof(TypeId) && p.Name != nameof(ControlType) && p.GetIndexParameters().Length == 0)
                .ToDictionary(p => char.ToLowerInvariant(p.Name[0]) + p.Name[1..], p => p.GetValue(this));
        }
    }

    public class PasswordboxAttribute : DynamicFormControlAttribute
    {
    }

    public class TextareaAttribute : DynamicFormControlAttribute
    {
        public int Rows { get; set; }
    }

    public class ImageAttribute : DynamicFormControlAttribute
    {
        public ImageAttribute(string bucket, string path)
        {
            Bucket = bucket;
            Path = path;
        }

        public string Bucket { get; }

        public string Path { get; }

        public int Max { get; set; }
    }

    public class UploadFileAttribute : DynamicFormControlAttribute
    {
        public UploadFileAttribute(string bucket, string path)
        {
            Bucket = bucket;
            Path = path;
        }

        public string Bucket { get; }

        public string Path { get; }

        public string FileType { get; set; }

        public int Max { get; set; }
    }

    public class RadioGroupAttribute : DynamicFormControlAttribute
    {
        public RadioGroupAttribute(string source)
        {
            Source = source;
        }

        /// <summary>Where the options come from: a "dict:code" or a url.</summary>
        public string Source { get; }

        public string OptionsArg { get; set; }
    }

    public class CheckboxGroupAttribute : DynamicFormControlAttribute
    {
        public CheckboxGroupAttribute(string source)
        {
            Source = source;
        }

        public string Source { get; }
    }

    public class SelectListAttribute : DynamicFormControlAttribute
    {
        public SelectListAttribute(string source)
        {
            Source = source;
        }

        public string Source { get; }

        public string OptionsArg { get; set; }

        public bool Multiple { get; set; }
    }

    public class TreeAttribute : DynamicFormControlAttribute
    {
        public TreeAttribute(string source)
        {
            Source = source;
        }

        public string Source { get; }

        public bool CheckStrictly { get; set; }

        public bool Multiple { get; set; }
    }
}
