/*
 * Walks a StringBuilder token by token without splitting it into an array. SplitSub returns one
 * token per call and moves a caller-held index, while SplitSubCount counts tokens the same way.
 * Both treat a run of separators as a single break.
 */
using System.Text;

public class StringHelper
{
    /// <summary>
    /// 分割字符串
    /// </summary>
    public static string SplitSub(StringBuilder str, ref int startIndex, char separator)
    {
        if (null == str || str.Length == 0 || startIndex < 0 || startIndex >= str.Length)
        {
            startIndex = -1;
            return string.Empty;
        }
        string result = string.Empty;
        int startPos = -1, endPos = str.Length;
        int length = str.Length;
        // Leading separators are skipped until the first token character sets startPos.
        for (int i = startIndex; i < length; ++i)
        {
            if (str[i] == separator)
            {
                if (startPos == -1) continue;
                endPos = i;
                break;
            }
            if (startPos == -1)
                startPos = i;
        }
        if (startPos >= 0)
        {
            result = str.ToString(startPos, endPos - startPos);
            length = str.Length;
            // Consumes the run of separators after the token so the next call starts on a token.
            // For "a,,b" from index 0 this returns "a" and sets startIndex to 3; the next call
            // returns "b" and sets it to -1.
            for (int i = endPos + 1; i < length; ++i)
            {
                if (str[i] != separator)
                    break;
                ++endPos;
            }
            startIndex = endPos + 1;
            if (startIndex >= str.Length)
                startIndex = -1;
        }
        else
            startIndex = -1;
        return result;
    }

    public static int SplitSubCount(StringBuilder str, char separator)
    {
        if (null == str || str.Length == 0)
            return 0;
        int result = 0;
        bool findSep = false;
        int length = str.Length;
        for (int i = 0; i < length; ++i)
        {
            if (str[i] != separator)
            {
                if (!findSep)
                {
                    ++result;
                    findSep = true;
                }
            }
            else
                findSep = false;
        }
        return result;
    }
}
