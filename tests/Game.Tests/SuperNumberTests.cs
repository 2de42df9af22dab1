using Xunit;

public class SuperNumberTests
{
    [Fact]
    public void ArithmeticCarriesAcrossExponents()
    {
        SuperNumber a = new SuperNumber(9.5, 2);
        SuperNumber b = new SuperNumber(5, 1);
        Assert.Equal(new SuperNumber(1, 3), a + b);
        Assert.Equal(new SuperNumber(9, 2), a - b);
        Assert.True(a > b);
        Assert.Equal(SuperNumber.Zero, a - a);
    }
}
