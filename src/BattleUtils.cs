/*
 * Grid arithmetic for battle targeting. Each method turns a target cell index into an array of
 * affected cell indices on a row-major grid, where index = row * width + column. Sweep picks cells
 * on the target's own row, splash picks a block of rows on one side of the target, and explode
 * picks the surrounding square. No state is kept, so the calls can be made in any order.
 */
using QFramework;

public class BattleUtils : IUtility
{
    // 给出目标位置，扫荡次数即可确定影响的下标，同一行；目标的下标，按位置排序就可以了
    public int[] GetSweepTarget(int targetPosition, int sweepCnt, bool isEnemy)
    {
        // An enemy row holds 4 cells and a player row 3, so capping sweepCnt at maxCols limits the
        // sweep to the other cells of the target's row.
        int maxCols = isEnemy ? 3 : 2;
        // A zero or negative count gives an empty array.
        if (sweepCnt <= 0) { return new int[0]; }
        if (sweepCnt > maxCols) { sweepCnt = maxCols; }
        int[] targets = new int[sweepCnt];
        int colCnt = maxCols + 1;
        for (int i = 1; i < sweepCnt + 1; ++i)
        {
            // When stepping right leaves the row, wrap left instead. Example for an enemy at
            // position 6 with a sweep of 3: positions 7, then 6-0-1=5, then 6-1-1=4. Results are
            // distinct and never include the target.
            if (targetPosition / colCnt != (targetPosition + i) / colCnt)
            {
                targets[i - 1] = targetPosition - (targetPosition + i) % colCnt - 1;
            }
            else
            {
                targets[i - 1] = targetPosition + i;
            }
        }
        return targets;
    }
    /// <summary>
    /// Fills from the nearest right-hand neighbour outward, then from the nearest left-hand one,
    /// stopping at resultCnt or at the row's ends. For example, gridSize 3, targetIdx 4, resultCnt
    /// 2 gives {5, 3}, and resultCnt 5 still gives only those two.
    /// </summary>
    public int[] GetSweepIdxs(int gridSize, int targetIdx, int resultCnt)
    {
        int targetRowIdx = targetIdx / gridSize;
        int targetColIdx = targetIdx % gridSize;
        var ret = new System.Collections.Generic.List<int>();
        for (int colIdx = targetColIdx + 1; colIdx < gridSize && ret.Count < resultCnt; ++colIdx)
        {
            ret.Add(targetRowIdx * gridSize + colIdx);
        }
        for (int colIdx = targetColIdx - 1; colIdx >= 0 && ret.Count < resultCnt; --colIdx)
        {
            ret.Add(targetRowIdx * gridSize + colIdx);
        }
        return ret.ToArray();
    }
    /// <summary>
    /// 获取溅射攻击波及的格子下标
    /// </summary>
    /// <param name="gridSize">正方形格子大小</param>
    /// <param name="targetIdx">目标下标</param>
    /// <param name="m">检测范围（行）（正方形格子，检测范围不能超过格子大小，建议为奇数）</param>
    /// <param name="n">检测范围（列）</param>
    /// <param name="isRight">是否优先向右检测</param>
    public int[] GetSplashIdxs(int gridSize, int targetIdx, int m, int n, bool isRight)
    {
        int targetRowIdx = targetIdx / gridSize;
        int targetColIdx = targetIdx % gridSize;
        // Rows come from n and the column half-width comes from m. An m of 3 or 4 both give one
        // column on each side, and an m of 1 gives only the target column.
        int halfH = (m - 1) / 2;

        int minRow, maxRow;
        // The target's own row is never included. For example, gridSize 5, targetIdx 7, m 3, n 2,
        // isRight true gives rows 2–3 and columns 1–3, so {11, 12, 13, 16, 17, 18}.
        if (isRight)
        {
            minRow = targetRowIdx + 1;    // 向右扩展n行
            maxRow = targetRowIdx + n;
        }
        else
        {
            minRow = targetRowIdx - n;    // 向左扩展n行
            maxRow = targetRowIdx - 1;
        }
        // 检查行范围有效性（不超出网格边界）
        minRow = System.Math.Max(minRow, 0);
        maxRow = System.Math.Min(maxRow, gridSize - 1);

        // 计算有效列范围（以目标列为中心）
        int minCol = targetColIdx - halfH;
        int maxCol = targetColIdx + halfH;
        minCol = System.Math.Max(minCol, 0);
        maxCol = System.Math.Min(maxCol, gridSize - 1);

        // This happens when the chosen side lies off the grid, such as isRight false on row 0.
        if (minRow > maxRow || minCol > maxCol)
        {
            return System.Array.Empty<int>();
        }

        var indices = new System.Collections.Generic.List<int>();
        // 遍历目标行范围内的所有有效行
        for (int row = minRow; row <= maxRow; ++row)
        {
            // 遍历有效列范围，生成当前行的有效下标
            for (int col = minCol; col <= maxCol; ++col)
            {
                int index = row * gridSize + col;
                indices.Add(index);
            }
        }

        return indices.ToArray();
    }
    /// <summary>
    /// 计算爆炸效果涉及的格子图标号
    /// </summary>
    /// <param name="size">正方形格子的每一行大小</param>
    /// <param name="targetPosition">目标格子位置索引</param>
    /// <param name="explodeRange">爆炸影响范围（1~2）</param>
    /// <returns>受影响的位置索引数组</returns>
    public int[] GetExplodeIdxs(int size, int targetPosition, int explodeRange)
    {
        if (explodeRange < 1) { return new int[0]; }

        // 获取目标格子的行列
        int col = targetPosition % size;
        int row = targetPosition / size;

        // 计算爆炸影响范围的行列边界
        int minCol = System.Math.Max(0, col - explodeRange);
        int maxCol = System.Math.Min(size - 1, col + explodeRange);
        int minRow = System.Math.Max(0, row - explodeRange);
        int maxRow = System.Math.Min(size - 1, row + explodeRange);

        var affectedIndices = new System.Collections.Generic.List<int>();
        // 遍历所有受影响的格子
        for (int c = minCol; c <= maxCol; c++)
        {
            for (int r = minRow; r <= maxRow; r++)
            {
                int index = r * size + c;
                if (index != targetPosition)
                { // 排除目标格子
                    affectedIndices.Add(index);
                }
            }
        }

        return affectedIndices.ToArray();
    }
}
