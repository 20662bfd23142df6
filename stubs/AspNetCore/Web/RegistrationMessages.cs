// Stand-in for the outside Sysato.AspNetCore.IntegratedMessage namespace: the messages a module publishes to register its menus, permissions, dictionaries, forms and domains.
using System.ComponentModel.DataAnnotations;
using System.Reflection;
using Moonlit.Utility;
using Sysato.AspNetCore.DynamicForm;
using Sysato.AspNetCore.DynamicForm.Controls;

namespace Sysato.AspNetCore.IntegratedMessage
{
    /// <summary>A module's menus. Type: 1 directory, 2 page, 3 layout page.</summary>
    public class MenuRegistrationMessage
    {
        public string Module { get; set; }

        public List<MenuItem> MenuItems { get; set; } = new();

        /// <summary>A directory; its path is its name.</summary>
        public static MenuItem Dir(string name, string title, string parent = null, bool hide = false)
        {
            return new MenuItem { Name = name, Title = title, Type = 1, Path = name, ParentName = parent, Hidden = hide };
        }

        /// <summary>A page; its path is its name, its permission patterns default to "{name}:*".</summary>
        public static MenuItem Component(string name, string title, string component, string perms = null,
            string parent = null, bool hide = false)
        {
            return new MenuItem
            {
                Name = name, Title = title, Type = 2, Path = name, Component = component,
                Perms = perms ?? $"{name}:*", ParentName = parent, Hidden = hide
            };
        }

        public class MenuItem
        {
            public string Name { get; set; }

            public string Title { get; set; }

            public string Icon { get; set; }

            public bool IsFrame { get; set; }

            public string Component { get; set; }

            /// <summary>Permission patterns joined by "|".</summary>
            public string Perms { get; set; }

            public object Query { get; set; }

            public int Type { get; set; }

            public string Path { get; set; }

            public string ParentName { get; set; }

            public bool Hidden { get; set; }

            /// <summary>This item, then the children with their parent set to this item.</summary>
            public IEnumerable<MenuItem> WithChildren(params MenuItem[] children)
            {
                var items = new List<MenuItem> { this };
                foreach (var child in children)
                {
                    child.ParentName = Name;
                    items.Add(child);
                }

                return items;
            }
        }
    }

    /// <summary>A module's permission tree. Type: 1 directory, 2 permission.</summary>
    public class PermissionRegistrationMessage
    {
        public string Module { get; set; }

        public List<Permission> Items { get; set; } = new();

        /// <summary>Adds a root directory and runs <paramref name="configure"/> on it.</summary>
        public PermissionRegistrationMessage AddItem(string name, string title, Action<Permission> configure)
        {
            var item = new Permission { Name = name, Title = title, Type = 1 };
            Items.Add(item);
            configure?.Invoke(item);
            return this;
        }

        public class Permission
        {
            public string Name { get; set; }

            public string Title { get; set; }

            public int Type { get; set; }

            public bool IsHidden { get; set; }

            public List<Permission> Children { get; set; } = new();

            /// <summary>
            /// Adds the controller's [Resource] name (titled by its [Display] name) with one child
            /// "{resource}:{method}" for each action that has a [Display]; returns this.
            /// </summary>
            public Permission AddItemWithResource(Type controllerType)
            {
                var resource = new Permission
                {
                    Name = ResourceName(controllerType),
                    Title = controllerType.GetCustomAttribute<DisplayAttribute>()?.GetName() ?? controllerType.Name,
                    Type = 2
                };
                resource.Children.AddRange(Actions(controllerType));
                Children.Add(resource);
                return this;
            }

            /// <summary>Adds the "{resource}:{method}" children of the controller directly under this; returns this.</summary>
            public Permission AddItemWithResourceActions(Type controllerType)
            {
                Children.AddRange(Actions(controllerType));
                return this;
            }

            /// <summary>Adds a directory child and runs <paramref name="configure"/> on it; returns this.</summary>
            public Permission AddDirectory(string name, string title, Action<Permission> configure)
            {
                var directory = new Permission { Name = name, Title = title, Type = 1 };
                Children.Add(directory);
                configure?.Invoke(directory);
                return this;
            }

            private static string ResourceName(Type controllerType)
            {
                return controllerType.GetCustomAttribute<ResourceAttribute>()?.Name ?? controllerType.Name;
            }

            private static IEnumerable<Permission> Actions(Type controllerType)
            {
                var resource = ResourceName(controllerType);
                return controllerType
                    .GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)
                    .Select(m => (Method: m, Display: m.GetCustomAttribute<DisplayAttribute>()))
                    .Where(x => x.Display != null)
                    .DistinctBy(x => x.Method.Name)
                    .Select(x => new Permission
                    {
                        Name = $"{resource}:{x.Method.Name}",
                        Title = x.Display.GetName() ?? x.Method.Name,
                        Type = 2
                    })
                    .ToList();
            }
        }
    }

    /// <summary>A module's dictionaries.</summary>
    public class DictRegistrationMessage
    {
        public string Module { get; set; }

        public List<Dict> Dicts { get; set; } = new();

        public static DictRegistrationMessage Create(string module)
        {
            return new DictRegistrationMessage { Module = module };
        }

        public DictRegistrationMessage AddDict(Dict dict)
        {
            Dicts.Add(dict);
            return this;
        }

        /// <summary>Adds a non-system dictionary without items.</summary>
        public DictRegistrationMessage AddNonSystem(string code, string label)
        {
            return AddDict(new Dict { Code = code, Label = label, IsSystem = false });
        }

        /// <summary>
        /// Adds a system dictionary for each enumeration class of the assembly: code the class name in
        /// snake case, label the class name, an item per instance (label its name, value its id).
        /// </summary>
        public DictRegistrationMessage AddEnumerationDicts(Assembly assembly)
        {
            var types = assembly.GetTypes()
                .Where(t => t.IsClass && !t.IsAbstract && typeof(Sysato.Domain.Enumeration).IsAssignableFrom(t));
            foreach (var type in types)
            {
                AddDict(new Dict
                {
                    Code = type.Name.ToUnderscoreCase(),
                    Label = type.Name,
                    IsSystem = true,
                    Items = Sysato.Domain.Enumeration.GetAll(type)
                        .Select(e => new DictItem(e.Name, e.Id.ToString(), null))
                        .ToList()
                });
            }

            return this;
        }

        public class Dict
        {
            public string Label { get; set; }

            public string Code { get; set; }

            public bool IsSystem { get; set; }

            public List<DictItem> Items { get; set; } = new();
        }

        public class DictItem
        {
            public DictItem(string label, string value, string tagStyle)
            {
                Label = label;
                Value = value;
                TagStyle = tagStyle;
            }

            public string Label { get; set; }

            public string Value { get; set; }

            public string TagStyle { get; set; }
        }
    }

    /// <summary>A module's dynamic forms.</summary>
    public class FormRegistrationMessage
    {
        public string Module { get; set; }

        public List<Form> Forms { get; set; } = new();

        /// <summary>
        /// A form for each class of the assembly with [DynamicForm], one "default" group, and an item
        /// for each public instance property.
        /// </summary>
        public static FormRegistrationMessage Create(string module, Assembly assembly)
        {
            var message = new FormRegistrationMessage { Module = module };
            foreach (var type in assembly.GetTypes().Where(t => t.IsClass))
            {
                var formAttribute = type.GetCustomAttribute<DynamicFormAttribute>();
                if (formAttribute == null)
                {
                    continue;
                }

                var name = formAttribute.Name ?? type.Name;
                var form = new Form { Name = name, Label = formAttribute.Label ?? name };
                form.Groups.Add(new FormGroup { Name = "default", Label = "默认", SortIndex = 0 });
                foreach (var property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
                {
                    var control = property.GetCustomAttribute<DynamicFormControlAttribute>();
                    form.Items.Add(new FormItem
                    {
                        Name = property.Name,
                        Label = property.GetCustomAttribute<DisplayAttribute>()?.GetName() ?? property.Name,
                        ControlType = control?.ControlType ?? "Textbox",
                        ControlParams = control?.GetControlParams() ?? new Dictionary<string, object>(),
                        Required = property.GetCustomAttribute<RequiredAttribute>() != null,
                        Span = property.GetCustomAttribute<DynamicFormFieldAttribute>()?.Span ?? 24,
                        Editable = true,
                        IsCustom = false
                    });
                }

                message.Forms.Add(form);
            }

            return message;
        }

        public class Form
        {
            public string Name { get; set; }

            public string Label { get; set; }

            public bool IsReadonly { get; set; }

            public List<FormGroup> Groups { get; set; } = new();

            public List<FormItem> Items { get; set; } = new();
        }

        public class FormGroup
        {
            public string Name { get; set; }

            public string Label { get; set; }

            public int SortIndex { get; set; }
        }

        public class FormItem
        {
            public string Name { get; set; }

            public string Label { get; set; }

            public string ControlType { get; set; }

            public Dictionary<string, object> ControlParams { get; set; } = new();

            public bool Required { get; set; }

            public bool IsCustom { get; set; }

            public bool Editable { get; set; }

            public int Span { get; set; }

            public object ValidationRules { get; set; }

            /// <summary>The group's name; null means "default".</summary>
            public string Group { get; set; }
        }
    }

    /// <summary>A module's domain types and their field names.</summary>
    public class DomainRegistrationMessage
    {
        public string Module { get; set; }

        public List<Domain> Domains { get; set; } = new();

        public class Domain
        {
            public Domain(string name, List<DomainField> fields)
            {
                Name = name;
                Fields = fields;
            }

            public string Name { get; set; }

            public List<DomainField> Fields { get; set; }
        }

        public class DomainField
        {
            public DomainField(string name)
            {
                Name = name;
            }

            public string Name { get; set; }
        }
    }
}
