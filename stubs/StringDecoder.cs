// Stand-in for the code that hides the program's strings: it decodes nothing and
// returns the text it is given as given. It is not the real decoder.
public static class StringDecoder
{
    public static string Decode(string text)
    {
        return text;
    }
}
