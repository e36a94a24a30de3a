using System;

namespace HomeMedia_Main.Movie_Files.DatabaseObjects
{
    /// <summary>
    /// A director or actor. Equal to a person or a string of the same name, ignoring case; a
    /// person not yet stored has Id -1.
    /// </summary>
    public class Person
    {
        public int Id { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// For the rows a DataGrid adds.
        /// </summary>
        public Person() : this(-1, null)
        {
        }

        public Person(int id, string name)
        {
            Id = id;
            Name = name;
        }

        public override bool Equals(object obj)
        {
            var person = obj as Person;
            var name = person != null ? person.Name : obj as string;
            if (person == null && name == null)
                return false;
            return string.Equals(Name, name, StringComparison.OrdinalIgnoreCase);
        }

        public override int GetHashCode()
        {
            return (Name ?? string.Empty).ToLowerInvariant().GetHashCode();
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
