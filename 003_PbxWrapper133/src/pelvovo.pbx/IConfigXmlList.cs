namespace pelvovo.pbx
{
    /// <summary>
    /// The access to a list of configuration nodes (see ConfigXmlList).
    /// </summary>
    internal interface IConfigXmlList
    {
    }
}
