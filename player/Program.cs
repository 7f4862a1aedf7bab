// The player: plays Unity's part for the game's scripts.
public static class Program
{
    public static int Main(string[] args)
    {
        return 0;
    }
}
