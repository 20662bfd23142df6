// Stand-in for the outside attribute types of Sysato.AspNetCore, Sysato.AspNetCore.TableImporting, Sysato.ObjectMapping, Moonlit.Boot.Swashbuckle and Moonlit.Configuration.
using Microsoft.AspNetCore.Mvc.ActionConstraints;
using Microsoft.AspNetCore.Mvc.ApplicationModels;
using Microsoft.AspNetCore.Mvc.Routing;
using Microsoft.AspNetCore.Routing;

namespace Sysato.AspNetCore
{
    /// <summary>Routes the controller under the template <c>name</c>, e.g. "sys-user".</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class SysatoApiAttribute : Microsoft.AspNetCore.Mvc.RouteAttribute
    {
        public SysatoApiAttribute(string name) : base(name)
        {
        }
    }

    /// <summary>Names the controller's permission resource.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class ResourceAttribute : Attribute
    {
        public ResourceAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    /// <summary>Each action of the controller without an HTTP method attribute answers POST.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class DefaultHttpPostAttribute : Attribute, IControllerModelConvention
    {
        public void Apply(ControllerModel controller)
        {
            foreach (var action in controller.Actions)
            {
                var hasMethod = action.Attributes.OfType<IActionHttpMethodProvider>().Any()
                                || action.Selectors.Any(s => s.ActionConstraints.OfType<HttpMethodActionConstraint>().Any());
                if (hasMethod)
                {
                    continue;
                }

                foreach (var selector in action.Selectors)
                {
                    selector.ActionConstraints.Add(new HttpMethodActionConstraint(new[] { "POST" }));
                    selector.EndpointMetadata.Add(new HttpMethodMetadata(new[] { "POST" }));
                }
            }
        }
    }
}

namespace Sysato.AspNetCore.TableImporting
{
    [AttributeUsage(AttributeTargets.Property)]
    public class ExcelColumnAttribute : Attribute
    {
        public ExcelColumnAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }
}

namespace Sysato.ObjectMapping
{
    /// <summary>Names the entity type a form or dto maps to.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class TypeMappingAttribute : Attribute
    {
        public Type TargetType { get; set; }
    }

    /// <summary>Marks a property not copied from the entity.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class IgnoreFromAttribute : Attribute
    {
    }

    /// <summary>Marks a property not copied to the entity.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class IgnoreToAttribute : Attribute
    {
    }
}

namespace Moonlit.Boot.Swashbuckle
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = true)]
    public class ApiScopeAttribute : Attribute
    {
        public ApiScopeAttribute(string scope)
        {
            Scope = scope;
        }

        public string Scope { get; }
    }
}

namespace Moonlit.Configuration
{
    /// <summary>Names the configuration section an options class binds to.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class ConfigurationPropertiesAttribute : Attribute
    {
        public ConfigurationPropertiesAttribute(string section)
        {
            Section = section;
        }

        public string Section { get; }
    }
}
