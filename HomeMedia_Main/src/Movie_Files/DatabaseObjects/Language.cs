namespace HomeMedia_Main.Movie_Files.DatabaseObjects
{
    /// <summary>
    /// A language a movie can be in; the combo boxes show it by ToString.
    /// </summary>
    public class Language
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public Language(int id, string name)
        {
            Id = id;
            Name = name;
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
