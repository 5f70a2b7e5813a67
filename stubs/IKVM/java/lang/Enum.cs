// Stand-in for the IKVM-converted OpenJDK class library (assembly IKVM): only the members the callers use.
// A Java enum becomes a class whose constants are its public static readonly fields of its own type, in declaration
// order; name() and ordinal() are taken from those fields.
using System;
using System.Linq;
using System.Reflection;

namespace java.lang
{
    public abstract class Enum
    {
        public string name() => Constants(GetType()).First(c => ReferenceEquals(c.Value, this)).Name;

        public int ordinal() => Array.FindIndex(Constants(GetType()), c => ReferenceEquals(c.Value, this));

        public override string ToString() => name();

        public static Enum valueOf(Type enumType, string name) => Constants(enumType).First(c => c.Name == name).Value;

        protected static T[] values<T>() where T : Enum => Constants(typeof(T)).Select(c => (T)c.Value).ToArray();

        private static (string Name, Enum Value)[] Constants(Type enumType) =>
            enumType.GetFields(BindingFlags.Public | BindingFlags.Static)
                    .Where(f => f.FieldType == enumType)
                    .Select(f => (f.Name, (Enum)f.GetValue(null)))
                    .ToArray();
    }
}
