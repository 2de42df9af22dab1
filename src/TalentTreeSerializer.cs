/*
 * Turns a TalentTree into a compact share code and back. Export runs Serialize into a BitWriter,
 * which packs fixed-width fields most significant bit first, then Base64-encodes the bytes behind
 * the prefix. Decode checks the prefix and decodes the Base64, then Deserialize reads the same
 * fields in the same order through a BitReader. It checks each range and returns null with an
 * error string on any failure. Serialize and Deserialize must change together, because any change
 * to field order or width makes existing codes unreadable.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// 天赋树位级序列化/反序列化
/// 编码格式：
/// [StartNodeID:13b][CurrentPointNum:7b][PointUsed:7b]
/// [UnlockedCount:7b][NodeID:13b × UnlockedCount]
/// [AttributeCount:7b][NodeID:13b + AttributeType:2b × AttributeCount]
/// 最后 Base64 编码，前缀 "TT:"
/// </summary>
public static class TalentTreeSerializer
{
    /// <summary>
    /// 分享码前缀
    /// </summary>
    public const string Prefix = "TT:";

    // ====== 位宽常量 ======
    private const int BITS_NODE_ID = 13;       // NodeID 最大 5000，需要 13 bits
    private const int BITS_POINTS = 7;         // 天赋点数最大 120，需要 7 bits
    private const int BITS_ATTR = 2;           // AttributeType 最大值 3，需要 2 bits
    private const int MAX_NODE_ID = 5000;
    private const int MAX_POINTS = 120;
    private const int MAX_COUNT = 120;

    // ====== 位写入器 ======
    /// <summary>
    /// 位级写入器，逐位写入并在满 8 位时 flush 到字节缓冲区
    /// </summary>
    private sealed class BitWriter
    {
        private readonly System.Collections.Generic.List<byte> _buf = new System.Collections.Generic.List<byte>();
        private int _cur;   // 当前正在拼接的字节
        private int _bits;  // 当前字节已填充的比特数

        /// <summary>
        /// 写入指定位宽的整数
        /// </summary>
        public void Write(int value, int bitCount)
        {
            // Emits the lowest bitCount bits of value from highest to lowest, so Write(5, 3)
            // appends 1, 0, 1, and bits of value above bitCount are not written.
            for (int i = bitCount - 1; i >= 0; i--)
            {
                _cur = (_cur << 1) | ((value >> i) & 1);
                if (++_bits == 8)
                {
                    _buf.Add((byte)_cur);
                    _cur = 0;
                    _bits = 0;
                }
            }
        }

        /// <summary>
        /// 将剩余不足 8 位的比特左对齐后返回完整字节数组
        /// </summary>
        public byte[] ToArray()
        {
            // Pads the last partial byte with zeros on the right, so three pending bits 101 become
            // 10100000. Deserialize never reads these trailing bits.
            if (_bits > 0)
            {
                _buf.Add((byte)(_cur << (8 - _bits)));
            }
            return _buf.ToArray();
        }
    }

    // ====== 位读取器 ======
    /// <summary>
    /// 位级读取器，从字节数组逐位读取
    /// </summary>
    private sealed class BitReader
    {
        private readonly byte[] _buf;
        private int _bytePos;   // 当前字节索引
        private int _bitPos = 7; // 当前比特索引（从最高位开始）

        public BitReader(byte[] buf)
        {
            _buf = buf;
        }

        /// <summary>
        /// 读取指定位宽的整数，字节流耗尽返回 false
        /// </summary>
        public bool TryRead(int bitCount, out int value)
        {
            value = 0;
            for (int i = 0; i < bitCount; i++)
            {
                // Running out of bytes partway through a value returns false, which callers treat
                // as a truncated code.
                if (_bytePos >= _buf.Length)
                {
                    return false;
                }
                // Shifts the accumulated value left and appends the current bit, so reading 3 bits
                // 101 yields 5.
                value = (value << 1) | ((_buf[_bytePos] >> _bitPos) & 1);
                if (--_bitPos < 0)
                {
                    _bitPos = 7;
                    _bytePos++;
                }
            }
            return true;
        }
    }

    // ====== 公开 API ======

    /// <summary>
    /// 将天赋树编码为带前缀的分享码
    /// </summary>
    public static string Export(TalentTree tree)
    {
        if (tree == null)
        {
            throw new ArgumentNullException(nameof(tree));
        }

        BitWriter w = new BitWriter();

        Serialize(tree, w);

        // An empty tree needs 13+7+7+7+7 = 41 bits, padded to 6 bytes, which Base64 turns into 8
        // characters after the prefix.
        return Prefix + Convert.ToBase64String(w.ToArray());
    }

    /// <summary>
    /// 将带前缀的分享码解码为天赋树
    /// </summary>
    public static TalentTree Decode(string code, out string errorMessage)
    {
        errorMessage = null;
        if (string.IsNullOrWhiteSpace(code))
        {
            errorMessage = "ShareCodeError";
            return null;
        }

        // Surrounding whitespace is accepted, but the prefix check is ordinal, so the prefix must
        // match case exactly.
        code = code.Trim();
        if (!code.StartsWith(Prefix, StringComparison.Ordinal))
        {
            errorMessage = "ShareCodeFormatError";
            return null;
        }

        byte[] buf;
        try
        {
            // Only the text after the prefix is Base64. Malformed input raises FormatException and
            // is reported as ShareCodeError.
            buf = Convert.FromBase64String(code.Substring(Prefix.Length));
        }
        catch (FormatException)
        {
            errorMessage = "ShareCodeError";
            return null;
        }

        return Deserialize(new BitReader(buf), out errorMessage);
    }

    /// <summary>
    /// 序列化为位流
    /// </summary>
    private static void Serialize(TalentTree tree, BitWriter w)
    {
        w.Write(tree.StartNodeID, BITS_NODE_ID);
        w.Write(tree.TotalPoints, BITS_POINTS);
        w.Write(tree.TotalPointsUsed, BITS_POINTS);

        // 写入排序后的已解锁节点
        var nodes = new List<int>(tree.UnlockedNodeIDs);
        // Sorting a copied list makes the code depend only on which nodes are unlocked, not on
        // insertion order, and leaves the tree's own list untouched.
        nodes.Sort();
        // Counts reuse the 7-bit point width, so the encoding itself can hold at most 127 entries.
        w.Write(nodes.Count, BITS_POINTS);
        foreach (var nodeID in nodes)
        {
            w.Write(nodeID, BITS_NODE_ID);
        }

        // 写入排序后的属性增益键值对
        var attrKeys = new List<int>(tree.AttributePicks.Keys);
        attrKeys.Sort();
        w.Write(attrKeys.Count, BITS_POINTS);
        foreach (var nodeID in attrKeys)
        {
            w.Write(nodeID, BITS_NODE_ID);
            w.Write((int)tree.AttributePicks[nodeID], BITS_ATTR);
        }
    }

    /// <summary>
    /// 从位流反序列化
    /// </summary>
    private static TalentTree Deserialize(BitReader r, out string errorMessage)
    {
        errorMessage = null;

        if (!r.TryRead(BITS_NODE_ID, out int startNodeID)
        || !r.TryRead(BITS_POINTS, out int totalPoints)
        || !r.TryRead(BITS_POINTS, out int totalPointsUsed))
        {
            errorMessage = "ShareCodeError";
            return null;
        }

        // 13 bits can carry up to 8191 and 7 bits up to 127, so these checks narrow decoded values
        // to MAX_NODE_ID and MAX_POINTS.
        if (startNodeID > MAX_NODE_ID || totalPoints > MAX_POINTS || totalPointsUsed > MAX_POINTS)
        {
            errorMessage = "ShareCodeError";
            return null;
        }

        if (!r.TryRead(BITS_POINTS, out int unlockedCount))
        {
            errorMessage = "ShareCodeError";
            return null;
        }
        // The unlocked count may reach MAX_COUNT + 1, one more than the attribute count allows
        // below.
        if (unlockedCount < 0 || unlockedCount > MAX_COUNT + 1)
        {
            errorMessage = "ShareCodeError";
            return null;
        }
        var unlockedNodeIDs = new List<int>(unlockedCount);
        for (int i = 0; i < unlockedCount; i++)
        {
            if (!r.TryRead(BITS_NODE_ID, out int nodeID))
            {
                errorMessage = "ShareCodeError";
                return null;
            }
            if (nodeID > MAX_NODE_ID)
            {
                errorMessage = "ShareCodeError";
                return null;
            }
            unlockedNodeIDs.Add(nodeID);
        }

        if (!r.TryRead(BITS_POINTS, out int attrCount))
        {
            errorMessage = "ShareCodeError";
            return null;
        }
        if (attrCount < 0 || attrCount > MAX_COUNT)
        {
            errorMessage = "ShareCodeError";
            return null;
        }
        var attributePicks = new Dictionary<int, AttributeType>(attrCount);
        for (int i = 0; i < attrCount; i++)
        {
            // Node ID and attribute are read as a pair, so a code that ends between them fails as
            // truncated.
            if (!r.TryRead(BITS_NODE_ID, out int nodeID) || !r.TryRead(BITS_ATTR, out int attr))
            {
                errorMessage = "ShareCodeError";
                return null;
            }
            if (nodeID > MAX_NODE_ID)
            {
                errorMessage = "ShareCodeError";
                return null;
            }
            // Two bits can hold 0 to 3, and any value AttributeType does not define is rejected
            // instead of cast.
            if (!Enum.IsDefined(typeof(AttributeType), attr))
            {
                errorMessage = "ShareCodeError";
                return null;
            }
            // The indexer lets a repeated node ID overwrite its earlier pick instead of throwing,
            // whereas repeated unlocked node IDs are kept as listed.
            attributePicks[nodeID] = (AttributeType)attr;
        }

        // The RawData constructor takes TotalPointsUsed and the unlocked list straight from the
        // code instead of starting from a fresh tree.
        return new TalentTree(new TalentTree.RawData
        {
            StartNodeID = startNodeID,
            TotalPoints = totalPoints,
            TotalPointsUsed = totalPointsUsed,
            UnlockedNodeIDs = unlockedNodeIDs,
            AttributePicks = attributePicks
        });
    }
}
