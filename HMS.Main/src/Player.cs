namespace HMS.Main
{
    /// <summary>
    /// A player the service starts media with: Path is its program, empty for the program the
    /// system opens the file with.
    /// </summary>
    public class Player
    {
        public Player(string name, string path)
        {
            Name = name;
            Path = path;
        }

        public string Name { get; private set; }

        public string Path { get; set; }
    }
}
