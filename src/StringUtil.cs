/*
 * Text helpers for splitting camel-case names and adding English ordinal suffixes to numbers.
 */
using System;
using System.Text;

public static class StringUtil
{
    private static readonly string UPPERCASE_CHARACTER_SET = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";

    public static string InsertCharacterBeforeCaps(string itemName, string seperator)
    {

        StringBuilder result = new StringBuilder();
        int currentStartOfWord = 0;
        // Scanning starts at index 1, so a leading capital adds no separator, and only A to Z
        // count as capitals. "ItemName" with " " gives "Item Name", "ABC" gives "A B C", and an
        // empty string returns empty.
        for (int i = 1; i < itemName.Length; i++)
        {
            if (UPPERCASE_CHARACTER_SET.Contains(itemName[i]))
            {
                result.Append(itemName.Substring(currentStartOfWord, i - currentStartOfWord));
                result.Append(seperator);
                currentStartOfWord = i;
            }
        }
        result.Append(itemName.Substring(currentStartOfWord, itemName.Length - currentStartOfWord));
        return result.ToString();
    }

    public static string AddOrdinalToNumber(int num)
    {
        if (num <= 0) return num.ToString();

        // Numbers whose last two digits are 11, 12 or 13 take th, so 112 gives 112th while 101
        // gives 101st; zero and negatives get no suffix.
        int digits = num % 100;
        switch (digits)
        {
            case 11:
            case 12:
            case 13:
                return num + "th";
            default:
                break;
        }
        switch (num % 10)
        {
            case 1:  return num + "st";
            case 2:  return num + "nd";
            case 3:  return num + "rd";
            default: return num + "th";
        }
    }
}
