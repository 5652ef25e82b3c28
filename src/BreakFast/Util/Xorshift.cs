/// <summary>
/// 乱数 (Xorshift128, Marsaglia 2003)。種は固定なので、同じ順に呼べば同じ値が出る。
/// </summary>
public class Xorshift
{
    private uint x = 123456789;
    private uint y = 362436069;
    private uint z = 521288629;
    private uint w = 88675123;

    /// <summary>
    /// 0 以上 2^31 未満 (int にキャストしても負にならない)
    /// </summary>
    public uint Generate()
    {
        uint t = x ^ (x << 11);
        x = y;
        y = z;
        z = w;
        w = (w ^ (w >> 19)) ^ (t ^ (t >> 8));
        return w >> 1;
    }

    /// <summary>
    /// 0 以上 1 未満
    /// </summary>
    public double Uniform()
    {
        return Generate() / 2147483648.0;
    }
}
