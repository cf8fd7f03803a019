/*
 * Finds one complete force–displacement cycle in time-sampled data and builds a
 * displacement-aligned average force curve from it. Analyze cleans and sorts the points, derives
 * zero-force and closure tolerances, and calls FindCandidates. FindCandidates uses FindSignedRuns
 * to split the series into runs of positive and negative force, then pairs each positive run with
 * the run right after it when that run is negative. Each pair is anchored on the zero-force
 * stretches just before and after it. An accepted cycle is cut into loading, unloading and return
 * branches that share their peak points. BuildAverageCurve collapses each branch by displacement,
 * averages loading with unloading on the positive side and return with unloading on the negative
 * side, and joins both halves at zero displacement.
 */
using System.Collections.ObjectModel;

namespace CallaRio.Features.Charting.Analysis;

/// <summary>
/// 循环位移-力曲线分析器。
/// 当前自动识别算法基于“力值完整正负半循环 + 首尾位移闭合”规则，通过扫描“零->正->负->零”的完整力循环结构，来定位目标循环。
/// </summary>
public sealed class CyclicForceDisplacementAnalyzer
{
    /// <summary>
    /// 执行循环曲线的通用分析。
    /// </summary>
    /// <param name="source">输入的原始数据点集合，包含时间、位移和力。</param>
    /// <param name="options">可选的分析参数选项，如果不传则使用默认参数。</param>
    /// <returns>返回识别到的循环、平均曲线和状态结果。</returns>
    public CyclicForceDisplacementResult Analyze(
        IEnumerable<CyclicForceDisplacementPoint> source,
        CyclicForceDisplacementOptions? options = null)
    {
        // A null source throws instead of producing a failure result; a null options falls back to
        // default settings.
        ArgumentNullException.ThrowIfNull(source);
        options ??= new CyclicForceDisplacementOptions();

        // 清理数据点：只保留时间、位移和力均为有效的浮点数，并按时间排序
        List<CyclicForceDisplacementPoint> cleanedPoints = source
            .Where(point => double.IsFinite(point.Time)
                         && double.IsFinite(point.Displacement)
                         && double.IsFinite(point.Force))
            .OrderBy(point => point.Time)
            .ToList();

        // 确保用户请求的目标循环索引至少为 1
        int targetCycleIndex = Math.Max(1, options.TargetCycleIndex);

        // 如果过滤后剩余的数据点少于设定的单支路最小点数的 3 倍（正向加载、负向卸载、正向回弹至少各需这么多点），直接返回失败
        if (cleanedPoints.Count < options.MinimumPointsPerBranch * 3)
        {
            // The branches share their peak points, so this count is only a first screen;
            // FindCandidates checks each branch count again.
            return CyclicForceDisplacementResult.Failure(
                cleanedPoints,
                targetCycleIndex,
                "有效数据点不足，无法识别完整闭合循环。");
        }

        // 计算全局位移最大值和最小值的差值（总位移振幅）
        double displacementMax = cleanedPoints.Max(point => point.Displacement);
        double displacementMin = cleanedPoints.Min(point => point.Displacement);
        // The span is taken over all cleaned points and later scales the closure tolerance and the
        // minimum cycle span; constant displacement gives 0 and fails the check below.
        double totalDisplacementSpan = displacementMax - displacementMin;

        // 计算全局最大正向力和最大负向力（保留符号）
        double globalPositivePeak = cleanedPoints.Max(point => point.Force);
        double globalNegativePeak = cleanedPoints.Min(point => point.Force);
        // Both peaks keep their sign, so the range is the sum of their magnitudes: peaks of 120
        // and -80 give 200.
        double totalForceRange = globalPositivePeak - globalNegativePeak;

        // 校验数据是否包含位移变化以及完整的正向和负向加载阶段
        if (totalDisplacementSpan <= 0
            || globalPositivePeak <= 0
            || globalNegativePeak >= 0
            || totalForceRange <= 0)
        {
            // Reached when displacement never changes or the force never reaches both sides of
            // zero.
            return CyclicForceDisplacementResult.Failure(
                cleanedPoints,
                targetCycleIndex,
                "数据没有同时包含正向和负向加载阶段。");
        }

        // 计算判定力幅值为 0 的死区容差（零带），由固定绝对值配置或总力幅比例决定
        double zeroTolerance = options.ForceZeroTolerance > 0
            ? options.ForceZeroTolerance
            : Math.Max(totalForceRange * options.ForceZeroToleranceRatio, double.Epsilon);

        // 计算首尾循环闭合的位移容差，由固定绝对值配置或总位移振幅比例决定
        double closureTolerance = options.ClosureTolerance > 0
            ? options.ClosureTolerance
            : totalDisplacementSpan * options.ClosureToleranceRatio;

        // 寻找所有候选的完整循环
        List<CycleCandidate> candidates = FindCandidates(
            cleanedPoints,
            globalPositivePeak,
            globalNegativePeak,
            totalDisplacementSpan,
            zeroTolerance,
            closureTolerance,
            options);

        // 如果一个合法的完整循环候选列表都为空，则返回分析失败
        if (candidates.Count == 0)
        {
            // Reached when no positive run followed by a negative run has zero-band anchors on
            // both outer sides and also passes the branch count, closure and span checks.
            return CyclicForceDisplacementResult.Failure(
                cleanedPoints,
                targetCycleIndex,
                "没有找到首尾位移和力值都闭合的完整循环。");
        }

        // 解析出实际使用的循环序列号：优先遵从用户指定的循环；如果候选不足且允许回退则返回最后一个；否则计 0 报错
        int actualCycleIndex = targetCycleIndex <= candidates.Count
            ? targetCycleIndex
            : options.FallbackToLastCompleteCycle
                ? candidates.Count
                : 0;

        // 无可用的闭环可供选择
        if (actualCycleIndex == 0)
        {
            // Example: asking for cycle 3 when two candidates exist selects cycle 2 if
            // FallbackToLastCompleteCycle is set, and the result then reports fallbackApplied.
            // Without fallback the index is 0 and this failure names the requested cycle. A
            // requested index of 0 or below has already been raised to 1.
            return CyclicForceDisplacementResult.Failure(
                cleanedPoints,
                targetCycleIndex,
                $"未找到第 {targetCycleIndex} 个完整循环。");
        }

        // 拿到被选定作为分析依据的最终循环片段
        CycleCandidate selected = candidates[actualCycleIndex - 1];

        // 构建三条支路（正向加载、负向卸载、正向回弹）在共同位移区间上的平均力曲线
        List<CyclicForceDisplacementAveragePoint> averageCurve = BuildAverageCurve(
            selected.Loading,
            selected.Unloading,
            selected.ReturnBranch);

        // 若相交的对齐平均数据点不足 2 个，则由于共用区间太小无法生成合法的平滑均值曲线
        if (averageCurve.Count < 2)
        {
            // BuildAverageCurve returns an empty list when any collapsed branch or either half
            // curve has fewer than two points, and that case ends here.
            return CyclicForceDisplacementResult.Failure(
                cleanedPoints,
                targetCycleIndex,
                "完整循环存在，但三条支路没有足够的共同位移区间。");
        }

        // 成功识别并返回可视化分析结果
        return new CyclicForceDisplacementResult(
            true,
            string.Empty,
            new ReadOnlyCollection<CyclicForceDisplacementPoint>(cleanedPoints),
            new ReadOnlyCollection<CyclicForceDisplacementPoint>(selected.Points),
            new ReadOnlyCollection<CyclicForceDisplacementPoint>(selected.Loading),
            new ReadOnlyCollection<CyclicForceDisplacementPoint>(selected.Unloading),
            new ReadOnlyCollection<CyclicForceDisplacementPoint>(selected.ReturnBranch),
            new ReadOnlyCollection<CyclicForceDisplacementAveragePoint>(averageCurve),
            candidates.Count,
            targetCycleIndex,
            actualCycleIndex,
            fallbackApplied: actualCycleIndex != targetCycleIndex);
    }

    /// <summary>
    /// 将连续的非零力阶段转换为一个有序的力符号块序列，并扫描这些块寻找相邻严格相隔正块与负块的完整循环对。
    /// </summary>
    /// <param name="points">已经过滤和时间排序的数据点。</param>
    /// <param name="globalPositivePeak">全局最大正向力。</param>
    /// <param name="globalNegativePeak">全局最小负向力（负值）。</param>
    /// <param name="totalDisplacementSpan">全局总位移振幅。</param>
    /// <param name="zeroTolerance">判定力为 0 的容差。</param>
    /// <param name="closureTolerance">判定位移首尾闭合的容差。</param>
    /// <param name="options">解析算法参数选项。</param>
    /// <returns>按时间排列的合法循环列表。</returns>
    private static List<CycleCandidate> FindCandidates(
        IReadOnlyList<CyclicForceDisplacementPoint> points,
        double globalPositivePeak,
        double globalNegativePeak,
        double totalDisplacementSpan,
        double zeroTolerance,
        double closureTolerance,
        CyclicForceDisplacementOptions options)
    {
        // 将点集转换为符号块
        List<ForceRun> runs = FindSignedRuns(points, zeroTolerance, options.MinimumPointsPerBranch);
        // Candidates are appended in run order, so they are in time order and the 1-based cycle
        // index counts from the earliest cycle.
        List<CycleCandidate> candidates = [];

        // 实际判定正向块最小峰值力阈值
        double minimumPositivePeak = globalPositivePeak * options.MinimumPeakMagnitudeRatio;
        // 实际判定负向块最小峰值力阈值（取绝对值比较）
        double minimumNegativePeakMagnitude = Math.Abs(globalNegativePeak) * options.MinimumPeakMagnitudeRatio;

        // 增量顺序扫描所有块，对成对的正向与负向模式进行组合
        for (int index = 0; index < runs.Count; index++)
        {
            // Runs holds only nonzero runs that reached MinimumPointsPerBranch points. Two runs
            // that are neighbours in this list may therefore be separated in the data by zero
            // stretches or dropped short blips.
            ForceRun positiveRun = runs[index];

            // 过滤掉峰值太低（比如只占全局最大拉力极小比例的）无意义正向抖动
            if (positiveRun.Sign != 1 || positiveRun.PeakForce < minimumPositivePeak)
            {
                // Example: with a global positive peak of 120 and a ratio of 0.5, a run peaking at
                // 50 can't start a cycle.
                continue;
            }

            int negativeIndex = index + 1;
            // The negative half must be the very next run; a positive run followed by another
            // positive run, or by nothing, starts no cycle.
            if (negativeIndex >= runs.Count || runs[negativeIndex].Sign != -1)
            {
                continue;
            }

            ForceRun negativeRun = runs[negativeIndex];
            // The negative peak is compared by magnitude against the same ratio of the global
            // negative peak.
            if (Math.Abs(negativeRun.PeakForce) < minimumNegativePeakMagnitude)
            {
                continue;
            }

            // 寻找符合条件的循环界线零点锚定：
            // 前零点：正向加载起始点之前最近的零力点
            int beforeZeroIndex = FindNearestZeroBefore(points, positiveRun.StartIndex, zeroTolerance);
            // 后零点：负向卸载结束点之后最近的零力点
            int afterZeroIndex = FindNearestZeroAfter(points, negativeRun.EndIndex, zeroTolerance);

            // 如果未找到闭合零点或前零点在后零点之后，排除非法片段
            if (beforeZeroIndex < 0 || afterZeroIndex <= beforeZeroIndex)
            {
                // Each side needs a zero-band point right next to the run pair. A run that flips
                // straight from negative to positive, or that starts at the first sample, gives -1
                // and the pair is dropped.
                continue;
            }

            // The slices below all use inclusive index ranges. Loading ends on the positive peak,
            // unloading runs from the positive peak to the negative peak, and the return branch
            // starts on the negative peak, so each peak point lies in two branches.
            CyclicForceDisplacementPoint beforeZero = points[beforeZeroIndex];
            // Closure compares these endpoints: force difference within the zero band, and
            // displacement difference within ClosureTolerance when that is positive, else within
            // the ratio times the global span. That fallback has no floor, so a zero ratio demands
            // equal displacements. Example: a span of 10 and a ratio of 0.05 allow 0.5.
            CyclicForceDisplacementPoint afterZero = points[afterZeroIndex];

            // 切割捕获一个完整的闭环片段（从前零点到后零点）
            List<CyclicForceDisplacementPoint> fullPoints = points
                .Skip(beforeZeroIndex)
                .Take(afterZeroIndex - beforeZeroIndex + 1)
                .ToList();

            // 切割捕获正向加载支路
            List<CyclicForceDisplacementPoint> loading = points
                .Skip(beforeZeroIndex)
                .Take(positiveRun.PeakIndex - beforeZeroIndex + 1)
                .ToList();

            // 切割捕获负向卸载支路
            List<CyclicForceDisplacementPoint> unloading = points
                .Skip(positiveRun.PeakIndex)
                .Take(negativeRun.PeakIndex - positiveRun.PeakIndex + 1)
                .ToList();

            // 切割捕获正向回弹撤销支路
            List<CyclicForceDisplacementPoint> returnBranch = points
                .Skip(negativeRun.PeakIndex)
                .Take(afterZeroIndex - negativeRun.PeakIndex + 1)
                .ToList();

            // 计算该循环的总位移跨度
            double cycleSpan = fullPoints.Max(point => point.Displacement)
                             - fullPoints.Min(point => point.Displacement);

            // 校验各中间支路的有效点数，必须满足设置中的最小点数要求
            bool branchCountsAreValid = loading.Count >= options.MinimumPointsPerBranch
                                     && unloading.Count >= options.MinimumPointsPerBranch
                                     && returnBranch.Count >= options.MinimumPointsPerBranch;

            // 校验前零点和后零点的力值与位移是否闭合合理
            bool endpointsClose = Math.Abs(beforeZero.Force - afterZero.Force) <= zeroTolerance
                               && Math.Abs(beforeZero.Displacement - afterZero.Displacement) <= closureTolerance;

            // 校验循环总跨度是否达到了全局范围的最小要求比例
            bool hasUsefulDisplacementRange = cycleSpan >= options.MinimumCycleSpanRatio * totalDisplacementSpan;

            // 如果以上全部合法，收录为候选
            if (!branchCountsAreValid || !endpointsClose || !hasUsefulDisplacementRange)
            {
                // The span check rejects cycles covering less than MinimumCycleSpanRatio of the
                // global displacement span.
                continue;
            }

            // After a match the loop jumps past the negative run, so each run belongs to at most
            // one candidate.
            candidates.Add(new CycleCandidate(
                fullPoints,
                loading,
                unloading,
                returnBranch));

            // 跳跃索引，消耗掉已经被当前合法循环使用的块
            index = negativeIndex;
        }

        return candidates;
    }

    /// <summary>
    /// 将序列按照力符号分解为连续的块对象。
    /// </summary>
    /// <param name="points">原始数据点集合。</param>
    /// <param name="zeroTolerance">判定为 0 的力容差。</param>
    /// <param name="minimumPoints">合法块的最小点数。</param>
    /// <returns>按时间顺序排列的合法块列表。</returns>
    private static List<ForceRun> FindSignedRuns(
        IReadOnlyList<CyclicForceDisplacementPoint> points,
        double zeroTolerance,
        int minimumPoints)
    {
        List<ForceRun> runs = [];
        // Sign 0 and indexes of -1 mean no run is open; AddRun adds nothing for that state.
        int currentSign = 0;
        int currentStart = -1;
        int currentEnd = -1;
        int currentPeak = -1;

        // Each point is classed against the zero band: force above zeroTolerance is positive,
        // force below its negative is negative, and anything in between is zero. The band is
        // ForceZeroTolerance when that is positive, otherwise ForceZeroToleranceRatio times the
        // force range, never below double.Epsilon. A range of 200 with a ratio of 0.01 gives 2.
        for (int index = 0; index < points.Count; index++)
        {
            // 计算当前点的力符号
            int sign = points[index].Force > zeroTolerance
                ? 1
                : points[index].Force < -zeroTolerance
                    ? -1
                    : 0;

            // 如果遇到了处于死区内的零值点，说明当前力符号块已结束或始终为零，则闭合收集
            if (sign == 0)
            {
                // A zero-band point closes any open run; consecutive zero points only call AddRun
                // on the empty state.
                AddRun(runs, points, currentSign, currentStart, currentEnd, currentPeak, minimumPoints);
                currentSign = 0;
                currentStart = -1;
                currentPeak = -1;
                currentEnd = -1;
                continue;
            }

            // 符号转换时关闭旧的非零块，并启动一个新的符号块
            if (sign != currentSign)
            {
                // A sign flip without passing through the zero band closes the old run and opens a
                // new one here; this point is also the new run's provisional peak.
                AddRun(runs, points, currentSign, currentStart, currentEnd, currentPeak, minimumPoints);
                currentSign = sign;
                currentStart = index;
                currentEnd = index;
                currentPeak = index;
                continue;
            }

            // 块内累积扩大结束边界，并实时求同符号块中的绝对力峰值最大点
            currentEnd = index;
            // The peak is the most positive force in a positive run or the most negative in a
            // negative run; strict comparisons keep the earliest point on ties.
            if (currentPeak < 0
                || (currentSign > 0 && points[index].Force > points[currentPeak].Force)
                || (currentSign < 0 && points[index].Force < points[currentPeak].Force))
            {
                currentPeak = index;
            }
        }

        // 最后收底保存最后一块数据
        AddRun(runs, points, currentSign, currentStart, currentEnd, currentPeak, minimumPoints);
        // Each point joins at most one run, so the runs are in time order and never overlap.
        return runs;
    }

    /// <summary>
    /// 将合法的力符号块保存至运行列表中。
    /// </summary>
    private static void AddRun(
        List<ForceRun> runs,
        IReadOnlyList<CyclicForceDisplacementPoint> points,
        int sign,
        int start,
        int end,
        int peakIndex,
        int minimumPoints)
    {
        // 过滤掉不完整的块或点数不足的碎末块
        if (sign == 0
            || start < 0
            || end < start
            || end - start + 1 < minimumPoints
            || peakIndex < 0)
        {
            // Runs shorter than minimumPoints are dropped: with a minimum of 5, a 4-point spike
            // leaves no entry, and the runs on either side of it become neighbours in the list.
            return;
        }

        // PeakForce keeps its sign, so callers take its absolute value for negative runs.
        runs.Add(new ForceRun(sign, start, end, peakIndex, points[peakIndex].Force));
    }

    /// <summary>
    /// 寻找指定起始点前第一个距离零力最近的数据点。
    /// </summary>
    private static int FindNearestZeroBefore(
        IReadOnlyList<CyclicForceDisplacementPoint> points,
        int index,
        double tolerance)
    {
        // Only the point right before the run can start the search; if it is outside the zero band
        // there is no anchor. Otherwise the walk goes back over the whole contiguous zero stretch
        // and returns its earliest point. Example: forces 5, 0.1, 0, -0.2 just before a run, with
        // a tolerance of 1, return the index of 0.1.
        int candidate = index - 1;
        if (candidate < 0 || Math.Abs(points[candidate].Force) > tolerance)
        {
            return -1;
        }

        while (candidate > 0 && Math.Abs(points[candidate - 1].Force) <= tolerance)
        {
            candidate--;
        }

        return candidate;
    }

    /// <summary>
    /// 寻找指定结束点后第一个距离零力最近的数据点。
    /// </summary>
    private static int FindNearestZeroAfter(
        IReadOnlyList<CyclicForceDisplacementPoint> points,
        int index,
        double tolerance)
    {
        // This mirrors the search before the run: the point right after the run must be in the
        // band, and the last point of the following zero stretch is returned.
        int candidate = index + 1;
        if (candidate >= points.Count || Math.Abs(points[candidate].Force) > tolerance)
        {
            return -1;
        }

        while (candidate + 1 < points.Count && Math.Abs(points[candidate + 1].Force) <= tolerance)
        {
            candidate++;
        }

        return candidate;
    }

    /// <summary>
    /// 通过线性加权位移对齐算法，将正向加载、负向卸载和正向回弹三条支路对齐为统一的平均力学曲线。
    /// </summary>
    private static List<CyclicForceDisplacementAveragePoint> BuildAverageCurve(
        IReadOnlyList<CyclicForceDisplacementPoint> loading,
        IReadOnlyList<CyclicForceDisplacementPoint> unloading,
        IReadOnlyList<CyclicForceDisplacementPoint> returnBranch)
    {
        // 将各支路按照位移值（保留 9 位小数精度）进行合并均值化
        List<CyclicForceDisplacementPoint> loadingCollapsed = CollapseByDisplacement(loading);
        // Collapsing sorts each branch by displacement and averages the points whose displacement
        // rounds to the same 9th decimal. This gives the ascending, single-valued sequences that
        // Interpolate and the overlap bounds rely on, and it drops the branch's time order.
        List<CyclicForceDisplacementPoint> unloadingCollapsed = CollapseByDisplacement(unloading);
        List<CyclicForceDisplacementPoint> returnCollapsed = CollapseByDisplacement(returnBranch);

        // 三条支路必须都有效
        if (loadingCollapsed.Count < 2 || unloadingCollapsed.Count < 2 || returnCollapsed.Count < 2)
        {
            // Each branch needs two distinct displacements to give an overlap and something to
            // interpolate on.
            return [];
        }

        // 构建拉伸侧半曲线：在位移大于等于 0 区域，使用 loading 和 unloading 支路求均值曲线
        List<CyclicForceDisplacementAveragePoint> positiveSide = BuildBranchAverage(
            loadingCollapsed,
            unloadingCollapsed,
            displacement => displacement >= 0);

        // 构建撤销反弹侧半曲线：在位移小于等于 0 区域，使用 return 和 unloading 支路求均值曲线
        List<CyclicForceDisplacementAveragePoint> negativeSide = BuildBranchAverage(
            returnCollapsed,
            unloadingCollapsed,
            displacement => displacement <= 0);

        // Unloading is the middle branch for both halves, and its force is interpolated at the
        // outer branch's own displacements. If either half has under two points, no curve is
        // returned, not even a one-sided one.
        if (positiveSide.Count < 2 || negativeSide.Count < 2)
        {
            return [];
        }

        // 合并两侧半曲线形成完整封闭的无缝均值曲线
        List<CyclicForceDisplacementAveragePoint> result = new(negativeSide.Count + positiveSide.Count + 1);
        foreach (CyclicForceDisplacementAveragePoint point in negativeSide)
        {
            // The negative half goes first so the merged curve ascends in displacement. A sample
            // at exactly 0 on both halves appears once, taken from the negative side.
            AddUnique(result, point);
        }

        // The negative half ends at or below 0 and the positive half starts at or above 0, so
        // these two points bracket zero.
        CyclicForceDisplacementAveragePoint lastNegative = negativeSide[^1];
        CyclicForceDisplacementAveragePoint firstPositive = positiveSide[0];

        // 如果正向侧起点跨过了位移零位，则通过线性插值巧妙插入一个精确穿过原点 0 的点
        if (lastNegative.Displacement < 0 && firstPositive.Displacement > 0)
        {
            // Example: a last negative point at -0.2 with average -10 and a first positive point
            // at 0.3 with average 15 give ratio 0.2 / 0.5 = 0.4, so the average force at 0 is -10
            // + 25 × 0.4 = 0.
            double ratio = -lastNegative.Displacement / (firstPositive.Displacement - lastNegative.Displacement);
            // This point is added directly because the next positive point lies above 0 and can't
            // collide with it; the list's capacity includes one slot for it.
            result.Add(new CyclicForceDisplacementAveragePoint(
                Displacement: 0,
                LoadingForce: Lerp(lastNegative.LoadingForce, firstPositive.LoadingForce, ratio),
                UnloadingForce: Lerp(lastNegative.UnloadingForce, firstPositive.UnloadingForce, ratio),
                AverageForce: Lerp(lastNegative.AverageForce, firstPositive.AverageForce, ratio)));
        }

        foreach (CyclicForceDisplacementAveragePoint point in positiveSide)
        {
            AddUnique(result, point);
        }

        return result;
    }

    /// <summary>
    /// 基于两条支路加权求得平均曲线半侧。
    /// </summary>
    private static List<CyclicForceDisplacementAveragePoint> BuildBranchAverage(
        IReadOnlyList<CyclicForceDisplacementPoint> outerBranch,
        IReadOnlyList<CyclicForceDisplacementPoint> middleBranch,
        Func<double, bool> includeDisplacement)
    {
        // 求两条支路的重叠位移区间的上下界
        double minimum = Math.Max(outerBranch[0].Displacement, middleBranch[0].Displacement);
        // Both lists ascend after collapsing, so the overlap is the later start and the earlier
        // end. Example: an outer branch from 0 to 5 and a middle branch from -1 to 4 give 0 to 4.
        // Disjoint ranges put the minimum above the maximum and give an empty half.
        double maximum = Math.Min(outerBranch[^1].Displacement, middleBranch[^1].Displacement);

        // 在外支路上按照位移遍历，通过线性插值获取中间支路在该位移下的力值，计算平均值
        return outerBranch
            .Where(point => point.Displacement >= minimum
                         && point.Displacement <= maximum
                         && includeDisplacement(point.Displacement))
            .ToList()
            .Select(point =>
            {
                double middleForce = Interpolate(middleBranch, point.Displacement);
                // LoadingForce carries the outer branch's force and UnloadingForce the
                // interpolated middle force, so on the negative half LoadingForce holds the return
                // branch's force.
                return new CyclicForceDisplacementAveragePoint(
                    point.Displacement,
                    point.Force,
                    middleForce,
                    (point.Force + middleForce) / 2);
            })
            .ToList();
    }

    private static void AddUnique(
        List<CyclicForceDisplacementAveragePoint> target,
        CyclicForceDisplacementAveragePoint point)
    {
        // Points within 1e-9 in displacement count as duplicates. Only the last added point is
        // compared, which is enough because points arrive in ascending displacement.
        if (target.Count == 0 || Math.Abs(target[^1].Displacement - point.Displacement) > 1e-9)
        {
            target.Add(point);
        }
    }

    /// <summary>
    /// 线性插值简便方法。
    /// </summary>
    private static double Lerp(double left, double right, double ratio)
        => left + (right - left) * ratio;

    /// <summary>
    /// 将一维序上的离散点按照位移小数取样（保留 9 位）分组，通过求同位移点力值取算术均值，消除位移重叠的垂直线段。
    /// </summary>
    private static List<CyclicForceDisplacementPoint> CollapseByDisplacement(
        IReadOnlyList<CyclicForceDisplacementPoint> source)
        => source
            .OrderBy(point => point.Displacement)
            .GroupBy(point => Math.Round(point.Displacement, 9))
            .Select(group => new CyclicForceDisplacementPoint(
                group.Average(point => point.Time),
                group.Average(point => point.Displacement),
                group.Average(point => point.Force)))
            .ToList();

    /// <summary>
    /// 根据给定的一维位移在分段线性曲线上进行力值线性插值。
    /// </summary>
    private static double Interpolate(
        IReadOnlyList<CyclicForceDisplacementPoint> points,
        double displacement)
    {
        // The points must ascend in displacement. Outside their range the end forces are held
        // constant and not extrapolated.
        if (displacement <= points[0].Displacement)
        {
            return points[0].Force;
        }

        if (displacement >= points[^1].Displacement)
        {
            return points[^1].Force;
        }

        for (int index = 1; index < points.Count; index++)
        {
            // The first point at or beyond the target closes the segment. Example: left (1, 10)
            // and right (3, 30) at displacement 2 give a ratio of 0.5 and a force of 20.
            if (displacement <= points[index].Displacement)
            {
                CyclicForceDisplacementPoint left = points[index - 1];
                CyclicForceDisplacementPoint right = points[index];
                double span = right.Displacement - left.Displacement;

                // A segment with no measurable width returns the right point's force instead of
                // dividing by zero.
                if (Math.Abs(span) <= double.Epsilon)
                {
                    return right.Force;
                }

                double ratio = (displacement - left.Displacement) / span;
                return left.Force + (right.Force - left.Force) * ratio;
            }
        }

        // Only a displacement that fails every comparison, such as NaN, reaches this line and gets
        // the last point's force.
        return points[^1].Force;
    }

    /// <summary>
    /// Sign is 1 or -1; StartIndex, EndIndex and PeakIndex are inclusive positions in the cleaned,
    /// time-sorted list.
    /// </summary>
    private sealed record ForceRun(
        int Sign,
        int StartIndex,
        int EndIndex,
        int PeakIndex,
        double PeakForce);

    /// <summary>
    /// Points is the whole cycle from the leading zero anchor to the trailing one; the three
    /// branches are slices of it that share their peak points.
    /// </summary>
    private sealed record CycleCandidate(
        List<CyclicForceDisplacementPoint> Points,
        List<CyclicForceDisplacementPoint> Loading,
        List<CyclicForceDisplacementPoint> Unloading,
        List<CyclicForceDisplacementPoint> ReturnBranch);
}
