// Stand-in for the outside Sysato.Domain namespace: the hi-lo id contract and the enumeration
// base class of the module's enumerations.
namespace Sysato.Domain
{
    /// <summary>An entity whose id is handed out by an id generator, one counter per hi-lo key.</summary>
    public interface IHiloId
    {
        long Id { get; set; }

        string GetHiloKey();
    }

    /// <summary>
    /// A class of named instances (public static fields of the class's own type), each with an int id.
    /// </summary>
    public abstract class Enumeration
    {
        protected Enumeration(int id, string name)
        {
            Id = id;
            Name = name;
        }

        public int Id { get; }

        public string Name { get; }

        public static explicit operator int(Enumeration enumeration) => enumeration.Id;

        public override string ToString() => Name;

        /// <summary>The instances declared as public static fields of the given enumeration class.</summary>
        public static IEnumerable<Enumeration> GetAll(Type type)
        {
            return type.GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static)
                .Where(f => typeof(Enumeration).IsAssignableFrom(f.FieldType))
                .Select(f => (Enumeration)f.GetValue(null));
        }
    }
}
