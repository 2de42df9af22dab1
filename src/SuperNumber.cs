using System;
using System.Runtime.CompilerServices;

// 超大数字结构，使用科学计数法表示 10^-2 到 10^1000 范围的数字
// 主要用于超大的经济数值和属性
// 优化版本：使用缓存和快速路径提升性能
[Serializable]
public struct SuperNumber : IComparable<SuperNumber>, IEquatable<SuperNumber>
{
    // 预计算的 10 的幂缓存
    private static double[] pow10Cache = null;
    /// <summary>
    /// The cache covers exponents -100 through 100 inclusive, which is 201 entries. The index is
    /// exp - Pow10CacheMin, so 10^-100 sits at index 0 and 10^0 at index 100.
    /// </summary>
    private const int Pow10CacheMin = -100;
    private const int Pow10CacheMax = 100;
    
    // 初始化 10 的幂缓存（延迟加载）
    private static double[] GetPow10Cache()
    {
        // The cache is built on first use. It is filled in a local array and assigned to the field
        // only once every entry is set.
        if (pow10Cache == null)
        {
            double[] cache = new double[Pow10CacheMax - Pow10CacheMin + 1];
            for (int i = Pow10CacheMin; i <= Pow10CacheMax; i++)
            {
                cache[i - Pow10CacheMin] = Math.Pow(10, i);
            }
            pow10Cache = cache;
        }
        return pow10Cache;
    }
    
    // 快速获取 10 的幂（使用缓存）
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static double Pow10(int exp)
    {
        double[] cache = GetPow10Cache();
        if (exp >= Pow10CacheMin && exp <= Pow10CacheMax)
        {
            return cache[exp - Pow10CacheMin];
        }
        return Math.Pow(10, exp);
    }
    // 尾数部分，范围在 [1, 10)
    private double mantissa;
    
    // 指数部分
    private int exponent;
    
    // 是否为负数
    private bool isNegative;

    /// <summary>
    /// Zero is the normalized (0, 0, false) form. That matches every field of default(SuperNumber),
    /// so equality-based zero checks also match values that were never initialized.
    /// </summary>
    public static readonly SuperNumber Zero = new SuperNumber(0, 0);
    public static readonly SuperNumber One = new SuperNumber(1, 0);
    
    // 构造函数
    public SuperNumber(double mantissa, int exponent, bool isNegative = false)
    {
        // The mantissa is treated as a magnitude and the sign lives only in isNegative. Normalize
        // takes Log10 of the mantissa, which needs a positive value, and every caller in this
        // struct passes a non-negative one.
        this.mantissa = mantissa;
        this.exponent = exponent;
        this.isNegative = isNegative;
        // Normalize moves any scale in the mantissa into the exponent, so callers may pass
        // unnormalized results such as a mantissa sum of 11 or a quotient of 0.5.
        Normalize();
    }
    
    // 规范化（使用缓存）
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private void Normalize()
    {
        // 检查无效值
        if (double.IsNaN(mantissa) || double.IsInfinity(mantissa) || mantissa == 0)
        {
            // Every NaN, infinite or zero mantissa collapses to the single zero form, so checks
            // like this == Zero match any zero however it was produced.
            mantissa = 0;
            exponent = 0;
            isNegative = false;
            return;
        }
        
        if (mantissa == 0)
        {
            exponent = 0;
            isNegative = false;
            return;
        }
        
        // 规范化：确保 mantissa 在 [1, 10) 范围内
        double absValue = mantissa;
        
        // 计算指数
        int exp = (int)Math.Floor(Math.Log10(absValue));
        // 注意：总是计算 normalizedMantissa，因为我们需要它来调整指数
        double normalizedMantissa = absValue / Pow10(exp);
        
        // 确保尾数在 [1, 10) 范围内
        if (normalizedMantissa >= 10.0)
        {
            // Floor(Log10) can land one decade off when the logarithm rounds near an integer,
            // which leaves the quotient at 10 or just under 1. These two branches shift it back by
            // one decade.
            normalizedMantissa /= 10.0;
            exp++;
        }
        else if (normalizedMantissa < 1.0 && normalizedMantissa > 0)
        {
            normalizedMantissa *= 10.0;
            exp--;
        }
        
        mantissa = normalizedMantissa;
        // The decade shift is added to the exponent passed in rather than replacing it. For
        // example, mantissa 15 with exponent 3 gives exp 1, mantissa 1.5 and exponent 4.
        this.exponent += exp;
    }
    
    // 从 double 转换为 SuperNumber（优化版本）
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static SuperNumber FromDouble(double value)
    {
        // 快速路径：检查特殊值
        if (double.IsNaN(value) || double.IsInfinity(value))
            return Zero;
        
        if (value == 0)
            return Zero;
        
        bool isNeg = value < 0;
        double absValue = Math.Abs(value);
        
        // 直接计算指数和尾数
        int exp = (int)Math.Floor(Math.Log10(absValue));
        // The magnitude is split here and normalized again in the constructor. For 2500, exp is 3
        // and the mantissa 2.5, and Normalize then finds a shift of 0. The sign was removed first
        // because the mantissa must be positive.
        double mantissa = absValue / Pow10(exp);
        
        // 创建结构体（使用构造函数以确保正确性）
        return new SuperNumber(mantissa, exp, isNeg);
    }
    
    // 从 int 转换为 SuperNumber（优化版本）
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static SuperNumber FromInt(long value)
    {
        // The long passes through double, so magnitudes beyond 2^53 are rounded to the nearest
        // representable double before splitting.
        return FromDouble(value);
    }
    
    // 隐式转换为 SuperNumber
    public static implicit operator SuperNumber(float value)
    {
        return FromDouble(value);
    }
    
    public static implicit operator SuperNumber(double value)
    {
        return FromDouble(value);
    }

    public static implicit operator SuperNumber(int value)
    {
        return FromInt(value);
    }
    
    public static implicit operator SuperNumber(long value)
    {
        return FromDouble(value);
    }

    // 显式转换为 double
    public static explicit operator double(SuperNumber sn)
    {
        return sn.ToDouble();
    }
    
    // 转换为 double（优化版本，使用缓存）
    public double ToDouble()
    {
        // 快速路径：零值
        if (this == Zero)
            return 0;
            
        // 使用缓存的 Pow10 方法
        double result = mantissa * Pow10(exponent);
        // Exponents above about 308 make the power infinite, so the result is positive or negative
        // infinity. Very negative exponents give 0.
        return isNegative ? -result : result;
    }
    
    // 转换为 float
    public float ToFloat()
    {
        // 检查是否超出 float 范围
        if (this == Zero)
            return 0f;
            
        // 如果指数超过 float 的最大范围，返回最大值
        if (exponent >= 39)
            return isNegative ? float.MinValue : float.MaxValue;
            
        // 计算 double 值并转换为 float
        double val = ToDouble();
        
        // 检查 NaN 和无穷大
        if (double.IsNaN(val))
            return float.NaN;
            
        // 检查是否超过 float 范围
        if (val >= float.MaxValue)
            return float.MaxValue;
            
        // A negative value below 39 in exponent can still exceed the float range, such as -5e38.
        // It is clamped here to float.MinValue, the most negative finite float, rather than cast
        // to negative infinity.
        if (val <= float.MinValue)
            return float.MinValue;
            
        return (float)val;
    }
    
    // 转换为 int（截断到 int 范围）
    public int ToIntClamped()
    {
        // 快速路径：零值
        if (this == Zero)
            return 0;
            
        double val = ToDouble();
        
        // 边界检查
        if (val >= 2147483647.0)
            return int.MaxValue;
        if (val <= -2147483648.0)
            return int.MinValue;
            
        // The cast truncates toward zero, so 2.7 gives 2 and -2.7 gives -2. The two checks above
        // keep the value within int range before the cast.
        return (int)val;
    }
    
    // 向上取整转换为 int（截断到 int 范围）
    public int CeilToInt()
    {
        if (this == Zero)
            return 0;
            
        double val = ToDouble();
        if (val >= int.MaxValue)
            return int.MaxValue;
        if (val <= int.MinValue)
            return int.MinValue;
            
        // Ceiling runs after the clamp checks. For example, 2147483646.5 passes the checks and
        // rounds up to int.MaxValue, which is still in range.
        return (int)Math.Ceiling(val);
    }
    
    // 向下取整转换为 int（截断到 int 范围）
    public int FloorToInt()
    {
        if (this == Zero)
            return 0;
            
        double val = ToDouble();
        if (val >= int.MaxValue)
            return int.MaxValue;
        if (val <= int.MinValue)
            return int.MinValue;
            
        // Floor moves toward negative infinity, so -2.3 gives -3 where ToIntClamped gives -2.
        return (int)Math.Floor(val);
    }
    
    // 四舍五入转换为 int（截断到 int 范围）
    public int RoundToInt()
    {
        if (this == Zero)
            return 0;
            
        double val = ToDouble();
        if (val >= int.MaxValue)
            return int.MaxValue;
        if (val <= int.MinValue)
            return int.MinValue;
            
        // AwayFromZero sends halves outward, so 2.5 gives 3 and -2.5 gives -3. Math.Round's
        // default banker's rounding would give 2 and -2.
        return (int)Math.Round(val, MidpointRounding.AwayFromZero);
    }

    // 加法运算符
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static SuperNumber operator +(SuperNumber a, SuperNumber b)
    {
        // 如果符号相同，直接相加
        if (a.isNegative == b.isNegative)
        {
            // Same-sign addition scales the operand with the smaller exponent down to the larger
            // exponent, adds the magnitudes and keeps the shared sign.
            if (a.exponent == b.exponent)
            {
                // 指数相同，直接相加尾数
                double sum = a.mantissa + b.mantissa;
                // A mantissa sum can reach nearly 20, and the constructor carries the extra
                // decade. For example, 6e2 + 5e2 gives 11 at exponent 2, which normalizes to
                // 1.1e3.
                return new SuperNumber(sum, a.exponent, a.isNegative);
            }
            else if (a.exponent > b.exponent)
            {
                // 优化：直接计算，减少中间变量
                double bScaled = b.mantissa * Pow10(b.exponent - a.exponent);
                // For example, 5e3 + 7e1 scales 7 by 10^-2 to 0.07 and sums 5.07 at exponent 3.
                // Once the exponent gap passes roughly 16 decades, the scaled term is lost to
                // double precision and the larger operand comes back unchanged.
                double sum = a.mantissa + bScaled;
                return new SuperNumber(sum, a.exponent, a.isNegative);
            }
            else
            {
                double aScaled = a.mantissa * Pow10(a.exponent - b.exponent);
                double sum = aScaled + b.mantissa;
                // This mirrors the branch above with b holding the larger exponent. The sign is
                // taken from a, which equals b's sign in this branch.
                return new SuperNumber(sum, b.exponent, a.isNegative);
            }
        }
        else
        {
            // 符号不同，相当于相减
            SuperNumber absA = a.Abs();
            // Opposite signs reduce to subtracting the smaller magnitude from the larger, with the
            // result taking the larger operand's sign. Zero has isNegative false, so -3 + Zero
            // also lands here, subtracts 0 from 3 and returns -3.
            SuperNumber absB = b.Abs();
            
            // Equal magnitudes return Zero directly instead of producing a zero mantissa through
            // subtraction.
            if (absA == absB)
                return Zero;
            
            SuperNumber result;
            if (absA > absB)
            {
                result = SubtractPositive(absA, absB);
                // SubtractPositive returns a non-negative value, so its parts are rewrapped with
                // the sign of the larger-magnitude operand. For example, -8 + 3 computes 8 - 3 = 5
                // and returns -5.
                return new SuperNumber(result.mantissa, result.exponent, a.isNegative);
            }
            else
            {
                result = SubtractPositive(absB, absA);
                return new SuperNumber(result.mantissa, result.exponent, b.isNegative);
            }
        }
    }
    
    // 辅助方法：两个同符号数相减（优化版本）
    private static SuperNumber SubtractPositive(SuperNumber left, SuperNumber right)
    {
        // left > right
        if (left == right)
            return Zero;
        
        // The caller must pass left > right, both non-negative, so the difference is never
        // negative. Cancellation is left to Normalize: 1.2e3 - 1.1e3 gives about 0.1 at exponent
        // 3, which becomes about 1e2.
        if (left.exponent == right.exponent)
        {
            // 指数相同，直接相减
            return new SuperNumber(left.mantissa-right.mantissa, left.exponent, false);
        }
        else if (left.exponent > right.exponent)
        {
            // right is scaled down to left's exponent. For example, 5e3 - 7e1 computes 5 - 0.07 =
            // 4.93 at exponent 3.
            double subtrahendAdjusted = right.mantissa * Pow10(right.exponent - left.exponent);
            return new SuperNumber(left.mantissa - subtrahendAdjusted, left.exponent, false);
        }
        else
        {
            double minuendAdjusted = left.mantissa * Pow10(left.exponent - right.exponent);
            return new SuperNumber(minuendAdjusted - right.mantissa, right.exponent, false);
        }
    }

    // 减法运算符
    public static SuperNumber operator -(SuperNumber a, SuperNumber b)
    {
        // Subtraction adds b with its sign flipped. Flipping Zero gives a zero mantissa that
        // Normalize resets to non-negative, so a - Zero adds plain Zero.
        SuperNumber negativeB = new SuperNumber(b.mantissa, b.exponent, !b.isNegative);
        return a + negativeB;
    }
    
    // 负号运算符
    public static SuperNumber operator -(SuperNumber a)
    {
        // Negation only flips the flag. For Zero, Normalize clears the flag again, so -Zero equals
        // Zero.
        return new SuperNumber(a.mantissa, a.exponent, !a.isNegative);
    }

    // 乘法运算符
    public static SuperNumber operator *(SuperNumber a, SuperNumber b)
    {
        // Mantissas in [1, 10) multiply into [1, 100) and the exponents add, with the constructor
        // carrying the extra decade. For example, 4e2 * 5e3 gives 20 at exponent 5, stored as 2e6.
        // A zero factor gives a zero mantissa and therefore Zero.
        bool resultNegative = a.isNegative != b.isNegative;
        return new SuperNumber(
            a.mantissa * b.mantissa,
            a.exponent + b.exponent,
            resultNegative
        );
    }

    // 除法运算符
    public static SuperNumber operator /(SuperNumber a, SuperNumber b)
    {
        // The comparison with Zero is exact, and every zero normalizes to that one form, so any
        // zero divisor throws.
        if (b == Zero)
            throw new DivideByZeroException();
        
        bool resultNegative = a.isNegative != b.isNegative;
        // The mantissa ratio lies in (0.1, 10), so at most one decade is borrowed. For example,
        // 2e5 / 4e2 gives 0.5 at exponent 3, which normalizes to 5e2.
        return new SuperNumber(
            a.mantissa / b.mantissa,
            a.exponent - b.exponent,
            resultNegative
        );
    }
    
    // 除法运算符（优化：使用 double 快速路径）
    public static SuperNumber operator /(SuperNumber a, double b)
    {
        if (b == 0)
            throw new DivideByZeroException();
            
        // The relational < binds tighter than !=, so this compares a's sign flag with whether b is
        // negative.
        bool resultNegative = a.isNegative != b < 0;
        double absB = Math.Abs(b);
        
        // 快速路径：直接计算结果
        double resultMantissa = a.mantissa / absB;
        // The exponent stays unchanged and the whole scale of b goes into the mantissa quotient,
        // which Normalize then moves into the exponent. For example, 3e10 / 1500 gives 0.002 at
        // exponent 10, which normalizes to 2e7.
        int resultExp = a.exponent;
        
        return new SuperNumber(resultMantissa, resultExp, resultNegative);
    }

    // 计算 power
    public static SuperNumber Pow(SuperNumber a, int exponent)
    {
        // Zero to the zeroth power throws. Any other value to the zeroth power is One.
        if (exponent == 0)
        {
            if (a == Zero)
                throw new ArgumentException("0^0 未定义");
            return One;
        }
        
        if (a == Zero)
        {
            // A negative power of Zero would divide by zero, so it throws. A positive power of
            // Zero is Zero.
            if (exponent <= 0)
                throw new ArgumentException("0 的负数次幂无定义");
            return Zero;
        }

        bool isNegative = a.isNegative;
        // The loop works on the magnitude only, and the sign is restored at the end from the
        // exponent's parity.
        SuperNumber baseValue = isNegative ? a.Abs() : a;
        
        SuperNumber result = One;
        SuperNumber basePower = baseValue;
        int absExponent = Math.Abs(exponent);
        
        // 快速幂算法
        for (int i = absExponent; i > 0; i >>= 1)
        {
            // This is square-and-multiply over the exponent's bits. For 5 (binary 101), result
            // first takes base and later base^4, giving base^5.
            if ((i & 1) == 1)
            {
                result *= basePower;
            }
            // basePower squares on every pass, so after k passes it holds base^(2^k).
            basePower *= basePower;
        }
        
        // 负指数
        if (exponent < 0)
        {
            // A negative power is the reciprocal of the positive one, computed with SuperNumber
            // division. For example, 4e1 to the power -2 gives 1 / 1.6e3 = 6.25e-4.
            result = One / result;
        }
        
        // 符号处理
        if (isNegative && (exponent & 1) == 1)
        {
            // Only an odd power of a negative base is negative. The bitwise test also holds for
            // negative odd exponents in two's complement, since -3 & 1 is 1.
            result = -result;
        }
        
        return result;
    }
    
    // 计算 power（实例方法版本）
    public SuperNumber Pow(int exponent)
    {
        return Pow(this, exponent);
    }
    
    // 比较方法（支持 > 和 < 运算符）
    public int CompareTo(SuperNumber other)
    {
        // 零值单独处理（零的指数为 0，不能按指数比较）
        if (mantissa == 0 || other.mantissa == 0)
        {
            // Each side maps to -1, 0 or 1 and those values are compared. So 5e-1, with exponent
            // -1, still compares greater than Zero.
            int sign = mantissa == 0 ? 0 : (isNegative ? -1 : 1);
            int otherSign = other.mantissa == 0 ? 0 : (other.isNegative ? -1 : 1);
            return sign.CompareTo(otherSign);
        }
        
        // 处理符号
        if (isNegative && !other.isNegative)
            return -1;
        if (!isNegative && other.isNegative)
            return 1;
        
        // 符号相同，比较绝对值
        if (isNegative)
        {
            // 都是负数，绝对值大的更小
            if (exponent != other.exponent)
                return other.exponent.CompareTo(exponent);
            // For two negatives the larger magnitude is the smaller value, so both comparisons are
            // reversed and -3e5 orders below -2e5.
            return other.mantissa.CompareTo(mantissa);
        }
        else
        {
            // 都是正数，比较指数和尾数
            if (exponent != other.exponent)
                return exponent.CompareTo(other.exponent);
            // Checking the exponent first relies on the normalized mantissa range [1, 10): a
            // larger exponent means a larger magnitude, so 9.9e2 orders below 1.0e3.
            return mantissa.CompareTo(other.mantissa);
        }
    }
    
    // 比较相等性（支持 == 和 != 运算符）
    public bool Equals(SuperNumber other)
    {
        // This is an exact field-wise comparison with no tolerance. Two computations whose
        // mantissas round differently in the last bit compare unequal.
        return isNegative == other.isNegative && 
               mantissa == other.mantissa && 
               exponent == other.exponent;
    }
    
    // 重写 Equals 方法
    public override bool Equals(object obj)
    {
        // Boxed values of other types, and null, give false.
        if (obj is SuperNumber other)
            return Equals(other);
        return false;
    }
    
    // 重写 GetHashCode 方法（优化）
    public override int GetHashCode()
    {
        // It hashes the same three fields that Equals compares, so equal values hash alike.
        return HashCode.Combine(mantissa, exponent, isNegative);
    }

    // 取绝对值（优化版本）
    public SuperNumber Abs()
    {
        // 快速路径：零值
        if (this == Zero)
            return Zero;
            
        // 快速路径：已经是正数
        if (!isNegative)
            return this;
            
        // Only negative values reach here; Zero and positive values were returned unchanged above.
        return new SuperNumber(mantissa, exponent, false);
    }
    
    // 静态取绝对值
    public static SuperNumber Abs(SuperNumber value)
    {
        return value.Abs();
    }
    
    // 比较运算符
    public static bool operator ==(SuperNumber left, SuperNumber right)
    {
        // == and != are exact through Equals, while the ordering operators below go through
        // CompareTo.
        return left.Equals(right);
    }
    
    public static bool operator !=(SuperNumber left, SuperNumber right)
    {
        return !left.Equals(right);
    }
    
    public static bool operator <(SuperNumber left, SuperNumber right)
    {
        return left.CompareTo(right) < 0;
    }
    
    public static bool operator >(SuperNumber left, SuperNumber right)
    {
        return left.CompareTo(right) > 0;
    }
    
    public static bool operator <=(SuperNumber left, SuperNumber right)
    {
        return left.CompareTo(right) <= 0;
    }
    
    public static bool operator >=(SuperNumber left, SuperNumber right)
    {
        return left.CompareTo(right) >= 0;
    }
    
    // 与 int 比较的运算符
    public static bool operator >=(SuperNumber left, int right)
    {
        // Mixed comparisons convert the right operand and reuse the SuperNumber operators. Forms
        // without an overload, such as > with an int, resolve through the implicit conversions
        // above.
        return left >= FromInt(right);
    }
    
    public static bool operator <=(SuperNumber left, int right)
    {
        return left <= FromInt(right);
    }
    
    // 与 float 比较的运算符
    public static bool operator >=(SuperNumber left, float right)
    {
        // A float widens to double exactly, so 0.1f compares as the double nearest that float, not
        // as 0.1.
        return left >= FromDouble(right);
    }
    
    public static bool operator <=(SuperNumber left, float right)
    {
        return left <= FromDouble(right);
    }
    
    // 与 double 比较的运算符
    public static bool operator >=(SuperNumber left, double right)
    {
        return left >= FromDouble(right);
    }
    
    public static bool operator <=(SuperNumber left, double right)
    {
        return left <= FromDouble(right);
    }

    // 转换为字符串（科学计数法）
    public string ToScientificNotation(int digits = 0, int maxExponent = 8)
    {
        if (this == Zero)
            return "0";
        
        // 如果指数小于最大指数，直接显示数值
        if (exponent < maxExponent)
        {
            // Below maxExponent the value prints as a whole number and any fraction is truncated.
            // With the default of 8, 1.2345e7 gives "12345000" and 2.5e-1 gives "0"; digits is not
            // used on this path.
            double val = ToDouble();
            return ((int)val).ToString();
        }
        
        // 否则使用科学计数法
        string sign = isNegative ? "-" : "";
        // The decimal separator follows the current culture. With digits 2, 3.14159e12 gives
        // "3.14e+12"; the default of 0 gives "3e+12".
        string mantissaStr = mantissa.ToString($"F{digits}");
        return $"{sign}{mantissaStr}e+{exponent}";
    }

    // 转换为字符串（英文后缀）
    public string ToEnglishString(int digits = 2)
    {
        if (this == Zero)
            return "0";
        
        string sign = isNegative ? "-" : "";
        // Formatting works on the magnitude and prepends the sign afterwards.
        SuperNumber absNum = isNegative ? new SuperNumber(mantissa, exponent, false) : this;
        
        // 使用指数范围来确定后缀（每 3 位指数对应一个后缀，从 K 开始）
        (int maxExponent, string suffix)[] englishSuffixes = new[]
        {
            (3, "K"), (6, "M"), (9, "B"), (12, "T"), (15, "Qa"),
            (18, "Qi"), (21, "Sx"), (24, "Sp"), (27, "O"), (30, "N"),
            (33, "D"), (36, "UD"), (39, "DD"), (42, "TD"), (45, "QaD"),
            (48, "QiD"), (51, "SxD"), (54, "SpD"), (57, "OD"), (60, "ND"),
            (63, "V"), (66, "UV"), (69, "DV"), (72, "TV"), (75, "QaV"),
            (78, "QiV"), (81, "SxV"), (84, "SpV"), (87, "OV"), (90, "NV")
        };
        
        // The table is rebuilt on each call. Each entry is the lowest exponent for its suffix, so
        // K covers exponents 3 to 5, M covers 6 to 8, and so on.
        int exp = absNum.exponent;
        
        // 如果指数小于 3，直接返回数值
        if (exp < 3)
        {
            // Below a thousand the value prints as a truncated integer, so 999.9 shows as "999"
            // and digits is ignored.
            double val = absNum.ToDouble();
            return sign + ((int)val).ToString();
        }
        
        // 找到合适的后缀（从最大指数开始向下查找）
        int selectedExponent = 3;
        // exp is at least 3 here, so the (3, "K") entry always matches and these defaults are
        // overwritten.
        string selectedSuffix = "K";
        
        // The scan runs from the largest suffix downward, so the biggest suffix not above exp
        // wins. Exponents past 90 stay on "NV", with the surplus digits kept in the number while
        // it fits a double; beyond that the value prints in scientific notation.
        for (int i = englishSuffixes.Length - 1; i >= 0; i--)
        {
            if (exp >= englishSuffixes[i].maxExponent)
            {
                selectedExponent = englishSuffixes[i].maxExponent;
                selectedSuffix = englishSuffixes[i].suffix;
                break;
            }
        }
        
        // mantissa * 10^exp = mantissa * 10^selectedExponent * 10^(exp - selectedExponent)
        // 所以显示值 = mantissa * 10^(exp - selectedExponent)
        double displayValue = absNum.mantissa * Pow10(exp - selectedExponent);
        // Within the table displayValue lies in [1, 1000); for 4.56e7, M is chosen and 4.56 * 10
        // prints as "45.60M". The fallback uses the default maxExponent of 8, which exp far
        // exceeds, so it prints the e+ form.
        if (double.IsInfinity(displayValue))
            return sign + absNum.ToScientificNotation(digits);
        string numberPart = displayValue.ToString($"F{digits}");
        
        return sign + numberPart + selectedSuffix;
    }

    // 转换为字符串（中文后缀）
    public string ToChineseString(int digits = 2)
    {
        if (this == Zero)
            return "0";
        
        string sign = isNegative ? "-" : "";
        SuperNumber absNum = isNegative ? new SuperNumber(mantissa, exponent, false) : this;
        
        // 使用指数范围来确定后缀（每 4 位指数对应一个后缀，从万开始）
        (int maxExponent, string suffix)[] chineseSuffixes = new[]
        {
            (4, "万"), (8, "亿"), (12, "兆"), (16, "京"), (20, "垓"),
            (24, "秭"), (28, "穰"), (32, "沟"), (36, "涧"), (40, "正"), (44, "载")
        };
        
        // Thresholds step by four: 万 covers exponents 4 to 7, 亿 covers 8 to 11, and 载 covers
        // everything from 44 upward.
        int exp = absNum.exponent;
        
        // 如果指数小于 4，直接返回数值
        if (exp < 4)
        {
            // Below 10^4 the value prints as a truncated integer, so 9999.5 shows as "9999".
            double val = absNum.ToDouble();
            return sign + ((int)val).ToString();
        }
        
        // 找到合适的后缀（从最大指数开始向下查找）
        int selectedExponent = 4;
        // exp is at least 4 here, so the 万 entry always matches and these defaults are
        // overwritten.
        string selectedSuffix = "万";
        
        for (int i = chineseSuffixes.Length - 1; i >= 0; i--)
        {
            if (exp >= chineseSuffixes[i].maxExponent)
            {
                selectedExponent = chineseSuffixes[i].maxExponent;
                selectedSuffix = chineseSuffixes[i].suffix;
                break;
            }
        }
        
        // mantissa * 10^exp = mantissa * 10^selectedExponent * 10^(exp - selectedExponent)
        // 所以显示值 = mantissa * 10^(exp - selectedExponent)
        double displayValue = absNum.mantissa * Pow10(exp - selectedExponent);
        // As in the English form, the fallback uses the default maxExponent of 8, which exp far
        // exceeds here, so the output is the mantissa and e+ exponent form.
        if (double.IsInfinity(displayValue))
            return sign + absNum.ToScientificNotation(digits);
        // Suffixes step by four digits. For example, 1.5e9 picks 亿 (8), shows 15 and prints
        // "15.00亿". Exponents past 44 stay on 载 while the value fits a double.
        string numberPart = displayValue.ToString($"F{digits}");
        
        return sign + numberPart + selectedSuffix;
    }

    // 默认 ToString 方法（使用科学计数法）
    public override string ToString()
    {
        // This uses digits 0 and maxExponent 8, so values below 1e8 print as truncated integers
        // and larger ones in a form like "3e+12".
        return ToScientificNotation();
    }
}
