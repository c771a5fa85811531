/*
 * Computes a case-insensitive Levenshtein edit distance between two strings using a full
 * dynamic-programming matrix, where each cell holds the fewest single-character edits turning a
 * prefix of one string into a prefix of the other.
 */
using System;

namespace DALMEVIA.PCSuit.TextUtils
{
    class TextSimilarity
    {
        public static int LevenshteinDistance(string strA, string strB)
        {
            // Null or empty input on either side yields Int32.MaxValue rather than the other
            // string's length, so it compares as the largest possible distance.
            if (String.IsNullOrEmpty(strA) || String.IsNullOrEmpty(strB))
                return Int32.MaxValue;
            
            string strLowerA = strA.ToLower();
            string strLowerB = strB.ToLower();

            int lenA = strA.Length;
            int lenB = strB.Length;
            int[,] matrix = new int[lenA + 1, lenB + 1];

            // The first column and row are the cost of building each prefix from an empty string,
            // one edit per character.
            for (int i = 0; i <= lenA; i++)
            {
                matrix[i, 0] = i;
            }

            for (int i = 0; i <= lenB; i++)
            {
                matrix[0, i] = i;
            }

            for (int i = 1; i <= lenA; i++)
            {
                for (int j = 1; j <= lenB; j++)
                {
                    // cost = 0, if sA[i] == sT[j]
                    // cost = 1, if sA[i] != sT[j]
                    int cost = 0;
                    if (strLowerA[i - 1] != strLowerB[j - 1])
                    {
                        cost = 1;
                    }

                    // 将d[i,j]置成三个值中最小的那个
                    // 矩阵[i-1,j]单元格的值 + 1
                    // 矩阵[i,j-1]单元格的值 + 1
                    // 矩阵[i-1,j-1]单元格的值 + cost
                    int above = matrix[i - 1, j] + 1;
                    int left = matrix[i, j - 1] + 1;
                    int diagonal = matrix[i - 1, j - 1] + cost;
                    int min = above < left ? above : left;
                    min = min < diagonal ? min : diagonal;
                    matrix[i, j] = min;
                }
            }

            // For example "Kitten" and "SITTING" give 3: two substitutions and one insertion,
            // since case is ignored.
            return matrix[lenA, lenB];
        }
    }
}
