namespace CoreUtils.Consts.AndroidOS
{
    /// <summary>
    /// Android API levels by release; cupcake and donut are the release names of 1.5 and 1.6.
    /// </summary>
    public enum APILevel
    {
        unknown = 0,
        Level_1 = 1,
        Level_1_1 = 2,
        Level_1_5 = 3,
        Level_1_6 = 4,
        Level_2 = 5,
        Level_2_1 = 7,
        Level_2_2 = 8,
        Level_2_3 = 9,
        Level_3_0 = 11,
        Level_3_1 = 12,
        Level_3_2 = 13,
        Level_4_0 = 14,
        cupcake = Level_1_5,
        donut = Level_1_6,
    }
}
