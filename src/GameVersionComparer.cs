/// <summary>
/// Compares dotted version strings such as "1.4.0" part by part as numbers, so "0.10.0" is newer
/// than "0.9.1". Missing parts count as 0 ("1.4" equals "1.4.0"); a part's trailing non-digits
/// are ignored ("1.2b" reads as 1.2), and an empty or null version reads as 0.
/// </summary>
public static class GameVersionComparer
{
    /// <summary>
    /// Returns -1 when a is older than b, 0 when they are equal and 1 when a is newer.
    /// </summary>
    public static int Compare(string a, string b)
    {
        string[] partsA = (a ?? string.Empty).Split('.');
        string[] partsB = (b ?? string.Empty).Split('.');
        int count = System.Math.Max(partsA.Length, partsB.Length);

        for (int i = 0; i < count; i++)
        {
            int numberA = i < partsA.Length ? ParsePart(partsA[i]) : 0;
            int numberB = i < partsB.Length ? ParsePart(partsB[i]) : 0;

            if (numberA != numberB)
            {
                return numberA < numberB ? -1 : 1;
            }
        }

        return 0;
    }

    /// <summary>
    /// Reads the leading digits of one part; a part without them reads as 0.
    /// </summary>
    static int ParsePart(string part)
    {
        int value = 0;
        string trimmed = part.Trim();

        for (int i = 0; i < trimmed.Length && char.IsDigit(trimmed[i]); i++)
        {
            value = value * 10 + (trimmed[i] - '0');
        }

        return value;
    }
}
