/// <summary>
/// The program's hidden strings. Each id stands for a text that is not in this source; io gives the
/// placeholder "$" followed by the id in its place.
/// </summary>
internal static class StringTable
{
    internal static string io(int id)
    {
        return "$" + id;
    }
}
