namespace HTMLEngine
{
    /// <summary>
    /// The reader of HTML text that reader delegates are given to work on.
    /// </summary>
    class Reader
    {
    }
}
