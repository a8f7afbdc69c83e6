namespace Dratavo.TelnoNex.DataTypes
{
    /// <summary>
    /// Kind of a script sent to devices; travels as an int. Its values are not named anywhere in
    /// the tree.
    /// </summary>
    public enum ScriptType
    {
    }
}
