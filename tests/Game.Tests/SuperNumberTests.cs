/*
 * Checks SuperNumber's mantissa-and-exponent arithmetic, its comparisons, and its printing of
 * values beyond a double's range.
 */
using Xunit;

public class SuperNumberTests
{
    [Fact]
    public void ArithmeticCarriesAcrossExponents()
    {
        SuperNumber a = new SuperNumber(9.5, 2);
        SuperNumber b = new SuperNumber(5, 1);
        // 9.5e2 + 5e1 = 950 + 50 = 1000, which gives mantissa 1 and exponent 3.
        Assert.Equal(new SuperNumber(1, 3), a + b);
        Assert.Equal(new SuperNumber(9, 2), a - b);
        Assert.True(a > b);
        Assert.Equal(SuperNumber.Zero, a - a);
    }

    [Fact]
    public void NumbersPastADoublesRangePrintInScientificNotation()
    {
        // 1.5e500 is far above a double's maximum of about 1.8e308.
        SuperNumber huge = new SuperNumber(1.5, 500);
        Assert.Equal("1.50e+500", huge.ToEnglishString());
        Assert.Equal("1.50e+500", huge.ToChineseString());
    }
}
