/*
 * Holds a single string value; SystemCodeInfo.getMap returns a flow map's content in it.
 */
namespace DBUtility
{
    public class KeyWord
    {
        public string value;
    }
}
