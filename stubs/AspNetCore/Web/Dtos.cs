// Stand-in for the outside Sysato.AspNetCore.Route, Sysato.AspNetCore.Controllers, Sysato.AspNetCore.Dtos, Sysato.SelectOptions and Sysato.TreeOptions namespaces: the shapes the controllers answer with.
namespace Sysato.AspNetCore.Route
{
    /// <summary>One entry of the front end's router.</summary>
    public class RouteEntry
    {
        public bool? AlwaysShow { get; set; }

        public bool Hidden { get; set; }

        public string Name { get; set; }

        public string Path { get; set; }

        public RouteMeta Meta { get; set; }

        public string Query { get; set; }

        public string Redirect { get; set; }

        public int Type { get; set; }

        public string Component { get; set; }

        public List<RouteEntry> Children { get; set; }
    }

    public class RouteMeta
    {
        public string Title { get; set; }

        public bool NoCache { get; set; }

        public string Link { get; set; }

        public string Icon { get; set; }
    }

    /// <summary>Route types: 1 directory, 2 component, 3 layout.</summary>
    public class RouteType : Sysato.Domain.Enumeration
    {
        public static readonly RouteType Directory = new(1, "Directory");
        public static readonly RouteType Component = new(2, "Component");
        public static readonly RouteType Layout = new(3, "Layout");

        private RouteType(int id, string name) : base(id, name)
        {
        }
    }
}

namespace Sysato.AspNetCore.Controllers
{
    /// <summary>One page of items and the total count.</summary>
    public class Paged<T>
    {
        public Paged(IList<T> items, int pageNum, int pageSize, long total)
        {
            Items = items;
            PageNum = pageNum;
            PageSize = pageSize;
            Total = total;
        }

        public IList<T> Items { get; set; }

        public int PageNum { get; set; }

        public int PageSize { get; set; }

        public long Total { get; set; }
    }
}

namespace Sysato.AspNetCore.Dtos
{
    public class PageResult<T> : Sysato.AspNetCore.Controllers.Paged<T>
    {
        public PageResult(IList<T> items, int pageNum, int pageSize, long total) : base(items, pageNum, pageSize, total)
        {
        }
    }
}

namespace Sysato.SelectOptions
{
    /// <summary>An option of a select list.</summary>
    public class SelectListDto
    {
        public SelectListDto(object value, string text)
        {
            Value = value;
            Text = text;
        }

        public SelectListDto(object value, string text, object extra) : this(value, text)
        {
            Extra = extra;
        }

        public object Value { get; set; }

        public string Text { get; set; }

        public object Extra { get; set; }

        public int SortIndex { get; set; }
    }

    /// <summary>An item of a picker column.</summary>
    public class PickerItemDto
    {
        public PickerItemDto(object id, string name)
        {
            Id = id;
            Name = name;
        }

        public object Id { get; set; }

        public string Name { get; set; }
    }
}

namespace Sysato.TreeOptions
{
    /// <summary>A node of a tree select.</summary>
    public class TreeDataOptionDto
    {
        public TreeDataOptionDto()
        {
        }

        public TreeDataOptionDto(object value, string text)
        {
            Value = value;
            Text = text;
        }

        public object Value { get; set; }

        public string Text { get; set; }

        public List<TreeDataOptionDto> Children { get; set; } = new();

        /// <summary>Adds the children and returns this node.</summary>
        public TreeDataOptionDto AddChildren(IEnumerable<TreeDataOptionDto> children)
        {
            Children.AddRange(children);
            return this;
        }
    }
}
