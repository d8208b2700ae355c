/*
 *  전체적으로 수학적인 연산을 수행합니다.
 */

using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

/// <summary>
/// Turns four values measured against the four corners of the input screen into a point on the
/// output display, and can also produce such values for a test point. Corner 0 is at (0,0), corner
/// 1 at (0,_sh), corner 2 at (_sw,_sh) and corner 3 at (_sw,0). MathFour drives the solve.
/// DataProcessing turns the values into corner distances. FindCircleCircleIntersections intersects
/// the circles of neighbouring corners. MathXY grows the radii until the four points close in.
/// FindPoint_A reduces them to one point, and ConvertXY maps it into output millimetres with the
/// configured offsets. The constructor reads all screen geometry from Config once, with the display
/// type choosing which keys apply. ClickDebug runs the reverse: it builds corner values for a point
/// and feeds them back through MathFour.
/// </summary>
public class FMath: SingletonA<FMath>{

    private double _sw = 0;     // 입력화면 넓이
    private double _sh = 0;     // 입력화면 높이

    private double _xv = 0;     // xyCoord.json 에 x 비율
    private double _spv = 0;    // xyCoord.json 에 speedOfSound 값
    /// <summary>
    /// In display type 1 the constructor leaves this at mn[1]/1920, the height ratio, because the
    /// width ratio is overwritten. ClickDebug reads it on entry and reassigns it.
    /// </summary>
    private double _pp = 0;     // 1 pixel 당 입력 화면 비율

    /// <summary>
    /// Output size is the input size divided by _pp, so w/_sw and h/_sh are the per-axis scale
    /// factors used by ConvertXY and ConvertPP.
    /// </summary>
    private double w = 0;   // 화면 pixel 의 넓이
    private double h = 0;   // 화면 pixel 의 높이

    public double offset_x = 0;     // 화면 pixe offset x
    public double offset_y = 0;     // 화면 pixe offset y

    /// <summary>
    /// Diagonal of the screen with its longer side halved, set in the constructor.
    /// </summary>
    private double _sds = 0;
    /// <summary>
    /// Also the target sum that DataProcessing applies to each pair of diagonally opposite corner
    /// distances.
    /// </summary>
    private double _sdf = 0;     // 입력 화면 대각선

    private double _shw = 0;
    private double _shh = 0;

    /// <summary>
    /// Squares of width and height, used as W² and H² in the corner-circle intersection formulas.
    /// </summary>
    private double _swp = 0;    
    private double _shp = 0;

    private string _d_path;

    private double min_up;    // 최소 증가치 {시간}
    private double mil_up;
    private double max_up;

    /// <summary>
    /// XYCrossCheck writes these, and FindCrossXY reads _t3. FindCrossXY therefore has to be called
    /// after a successful XYCrossCheck on the same segment.
    /// </summary>
    private double _t1 = 0;
    private double _t2 = 0;
    private double _t3 = 0;

    private int m_nDisplayType = 0; // Type 2 (Old_Type) : 0, Type 1 (New_Type) : 1 

    /// <summary>
    /// Loads the geometry once. Type 1 takes separate width and height ratios from mn over 1080 and
    /// 1920, while any other type uses a single ratio from screen[4] for both axes. Offsets are
    /// divided by the ratio of their own axis, so they share units with w and h.
    /// </summary>
    private FMath()
    {
        m_nDisplayType = SingletonA<Config>.Instance.GetValueInt("type");       // Type 2 (old_Type) : 0, Type 1 (New_Type) : 1

        if (m_nDisplayType == 1)
        {
            _sw = SingletonA<Config>.Instance.GetValueDouble("screen", 5);     // Find Config, Optioned Screen Width Key Name
            _sh = SingletonA<Config>.Instance.GetValueDouble("screen", 6);   // Find Config, Optioned Screen Height Key Name

            double p_width = SingletonA<Config>.Instance.GetValueDouble("mn", 0);        // point of number..
            // Example: mn[0] = 540 gives _pp = 0.5, so _sw = 1000 gives w = 2000 and a configured
            // offset_x of 10 becomes 20.
            _pp = p_width / 1080;

            w = _sw / _pp;                          // 출력 화면 넓이 mm로 변환
            offset_x = SingletonA<Config>.Instance.GetValueDouble("offset_2", 0);       // 출력 화면 offset
            offset_x = offset_x / _pp;                                                 // 출력 화면 offset mm로 변환

            double p_height = SingletonA<Config>.Instance.GetValueDouble("mn", 1);       // point of number..
            // The height ratio replaces the width ratio here, so h and offset_y use it, and _pp
            // keeps this value after construction.
            _pp = p_height / 1920;

            h = _sh / _pp;                          // 출력 화면 높이 mm로 변환
            offset_y = SingletonA<Config>.Instance.GetValueDouble("offset_2", 1);       // 출력 화면 offset
            offset_y = offset_y / _pp;              // 출력 화면 offset mm로 변환
        }
        else
        {
            _sw = SingletonA<Config>.Instance.GetValueDouble("screen", 0);     // Find Config, Optioned Screen Width Key Name
            _sh = SingletonA<Config>.Instance.GetValueDouble("screen", 1);   // Find Config, Optioned Screen Height Key Name
            _pp = SingletonA<Config>.Instance.GetValueDouble("screen", 4);         // Find Config, Type 2 -> N

            w = _sw / _pp;                          // 출력 화면 넓이 mm로 변환
            h = _sh / _pp;                          // 출력 화면 높이 mm로 변환

            offset_x = SingletonA<Config>.Instance.GetValueDouble("offset_1", 0);       // 출력 화면 offset
            offset_x = offset_x / _pp;                                                 // 출력 화면 offset mm로 변환

            offset_y = SingletonA<Config>.Instance.GetValueDouble("offset_1", 1);       // 출력 화면 offset
            offset_y = offset_y / _pp;              // 출력 화면 offset mm로 변환
        }

        _xv = SingletonA<Config>.Instance.GetValueDouble("screen", 2);                                  // Find Config, Optioned XV key Name
        _spv = SingletonA<Config>.Instance.GetValueDouble("screen", 3);                         // Find Config, Optioned Speed Of Sound Key Name

        // The longer side is halved. Example: _sw = 1000, _sh = 500 gives Diagonal(500, 500) ≈
        // 707.1.
        if (_sw > _sh)
        {
            _sds = Diagonal(_sw * 0.5, _sh);
        }
        else
        {
            _sds = Diagonal(_sw, _sh * 0.5);
        }

        _sdf = Diagonal(_sw, _sh);

        _shw = _sw * 0.5;   // screen half width
        _shh = _sh * 0.5;   // screen half height

        _swp = _sw * _sw;   // screen width power..
        _shp = _sh * _sh;   // screen height power..
    }

    /// <summary>
    /// The body is empty, so each WriteLog call builds its string and then discards it.
    /// </summary>
    internal void WriteLog(string a)
    {
    }

    /// <summary>
    /// Expects four corner values in corner order 0..3. It solves for the input-screen point and
    /// returns it in output millimetres with the y sign flipped.
    /// </summary>
    internal double[] MathFour(double[] a)
    {
        return ConvertXY(MathXY(a, _sdf, _sw, _sh, false));
    }

    /// <summary>
    /// Flips y so that it grows from the top, scales both axes into output units and subtracts the
    /// offsets. Example, type 0 with _sw = 1000, _sh = 500, _pp = 2 and zero offsets: (100, 100)
    /// gives y = 400, x_mm = 50, y_mm = 200, and the result is (50, -200).
    /// </summary>
    private double[] ConvertXY(double[] a)
    {
        double x = a[0];
        double y = _sh - a[1];

        double x_mm = w * x / _sw;
        double y_mm = h * y / _sh;

        double real_x = x_mm - offset_x;
        double real_y = y_mm - offset_y;

        // Type 1 alone gets this fixed linear x correction and the constant shifts.
        if (m_nDisplayType == 1)
        {
            real_x = real_x * 1.0058 + 0.0279;
            real_x = real_x - 2;
            real_y = real_y + 1;
        }

        return new double[] { real_x, -real_y };
    }

    /// <summary>
    /// Single-axis form of ConvertXY rounded to an int: i == 0 converts an x value, any other i a y
    /// value. The x correction factor is applied here for both display types, without the -2/+1
    /// shifts and without negating y.
    /// </summary>
    private int ConvertPP(double a, int i)
    {
        double re = 0;

        if(i == 0)
        {
            re = w * a / _sw;
            re = re - offset_x;
            re = re * 1.0058 + 0.0279;
        }
        else
        {
            re = h * (_sh - a) / _sh;
            re = re - offset_y;
        }

        return (int)Math.Round(re);
    }
    
    /// <summary>
    /// The w and h parameters shadow the output-size fields, and MathFour passes _sw and _sh for
    /// them. The circle step itself reads the fields _sw and _sh directly.
    /// </summary>
    private double[] MathXY(double[] a, double s, double w, double h, bool _b)
    {
        double[] real_up = DataProcessing(a[0], a[1], a[2], a[3], s, w, h);
        // With p = 0 the call leaves real_up unchanged, giving the starting intersection points.
        double[] _xy = FindCircleCircleIntersections(real_up, 0);

        double[] a_up = new double[] { _xy[4], _xy[5] };
        double[] b_up = new double[] { _xy[0], _xy[1] };
        double[] c_up = new double[] { _xy[2], _xy[3] };
        double[] d_up = new double[] { _xy[6], _xy[7] };

        // These are the four edges of the quadrilateral taken in the order a→c→d→b→a. The variable
        // names don't match the pairs measured.
        double _ad = Distance(a_up, c_up);
        double _bc = Distance(c_up, d_up);
        double _cd = Distance(d_up, b_up);
        double _da = Distance(b_up, a_up);

        int _lop = 0;
        double _up = 0.01 * (_lop + 1);

        // Each pass enlarges the radii and keeps the new points only while every edge shrinks. The
        // loop exits once any edge is 0.1 or less.
        while (_ad > 0.1 && _bc > 0.1 && _cd > 0.1 && _da > 0.1)
        {
            // After 101 accepted passes the loop gives up. _lop is decremented only for the log
            // line.
            if (_lop > 100)
            {
                _lop--;
                break;
            }

            // FindCircleCircleIntersections adds p to real_up in place after squaring it, so
            // increments accumulate. Across calls the radii used are original, original, +0.01,
            // +0.03, +0.06, and so on.
            double[] _rxy = FindCircleCircleIntersections(real_up, _up);
            double[] a_xy = new double[] { _rxy[4], _rxy[5] };
            double[] b_xy = new double[] { _rxy[0], _rxy[1] };
            double[] c_xy = new double[] { _rxy[2], _rxy[3] };
            double[] d_xy = new double[] { _rxy[6], _rxy[7] };

            double _r_ac = Distance(a_xy, c_xy);
            double _r_bc = Distance(c_xy, d_xy);
            double _r_cd = Distance(d_xy, b_xy);
            double _r_da = Distance(b_xy, a_xy);

            // If any edge would grow, the previous points are kept and the search ends.
            if (_r_ac > _ad || _r_bc > _bc || _r_cd > _cd || _r_da > _da)
            {
                break;
            }

            a_up = a_xy;
            d_up = d_xy;
            b_up = b_xy;
            c_up = c_xy;

            _ad = _r_ac;
            _bc = _r_bc;
            _cd = _r_cd;
            _da = _r_da;

            _lop++;
            _up = 0.01 * (_lop + 1);
        }

        WriteLog(string.Format("upcount : {0}", _lop));                 // UpCount View..

        // The order a, c, d, b is the left-, top-, right- and bottom-edge points going round the
        // quadrilateral, which is the order FindPoint_A's line formulas assume.
        double[] xs = new double[] { a_up[0], c_up[0], d_up[0], b_up[0] };
        double[] ys = new double[] { a_up[1], c_up[1], d_up[1], b_up[1] };

        StringBuilder sb = new StringBuilder();

        sb.Append(string.Format("ab xy(mm) {0}, {1}\r\n", a_up[0], a_up[1])); sb.Append(string.Format("cb xy(mm) {0}, {1}\r\n", c_up[0], c_up[1]));
        sb.Append(string.Format("ad xy(mm) {0}, {1}\r\n", b_up[0], b_up[1])); sb.Append(string.Format("cd xy(mm) {0}, {1}", d_up[0], d_up[1]));

        WriteLog(sb.ToString());

        return FindPoint_A(xs, ys);
    }

    /// <summary>
    /// Computes the arithmetic mean incrementally: it starts from the mean of the first two points,
    /// and each later point moves the mean by its difference divided by i + 1. Example: xs 0, 2, 4,
    /// 6 gives 1, then 2, then 3. The bool is not read.
    /// </summary>
    private double[] FindPoint(double[] xs, double[] ys, bool a)
    {
        double[] _p = new double[] { ((xs[0] + xs[1]) * 0.5f), ((ys[0] + ys[1]) * 0.5f) };

        for (int i = 2; i < xs.Length; i++)
        {
            _p[0] += ((xs[i] - _p[0]) / (i + 1));
            _p[1] += ((ys[i] - _p[1]) / (i + 1));
        }

        WriteLog(string.Format("Return Find G Point XY : {0}, {1}", _p[0], _p[1]));
        return _p;
    }

    /// <summary>
    /// Sorts xs and ys independently and in place, so the caller's arrays are reordered and x/y
    /// pairs are no longer matched. It returns the midpoint of the extreme values.
    /// </summary>
    private double[] FindPoint(double[] xs, double[] ys)
    {
        for (int i = 0; i < xs.Length; i++)
        {
            for (int j = i + 1; j < xs.Length; j++)
            {
                if (xs[i] > xs[j])
                {
                    double tmp = xs[i];
                    xs[i] = xs[j];
                    xs[j] = tmp;
                }

                if (ys[i] > ys[j])
                {
                    double tmp = ys[i];
                    ys[i] = ys[j];
                    ys[j] = tmp;
                }
            }
        }

        // An extreme at or beyond a screen edge (≤ 0, or ≥ _sw/_sh) is replaced by its neighbour
        // in sorted order. At least two elements are needed.
        double x1 = (xs[0] <= 0) ? xs[1] : xs[0];
        double x2 = (xs[xs.Length - 1] >= _sw) ? xs[xs.Length - 2] : xs[xs.Length - 1];

        double y1 = (ys[0] <= 0) ? ys[1] : ys[0];
        double y2 = (ys[ys.Length - 1] >= _sh) ? ys[ys.Length - 2] : ys[ys.Length - 1]; //  프로젝션 가로 세로 끝..

        double[] _p = new double[] { ((x1 + x2) * 0.5f), ((y1 + y2) * 0.5f) };

        WriteLog(string.Format("Return Find Point XY : {0}, {1}", _p[0], _p[1]));
        return _p;
    }

    /// <summary>
    /// _t2 is the cross product of the two direction vectors, and _t3 is the parameter along a→b
    /// where it meets the line through c and d. Only the a→b segment is range-checked.
    /// </summary>
    private bool XYCrossCheck(double[] _a, double[] _b, double[] _c, double[] _d)
    {
        _t1 = 0; _t2 = 0; _t3 = 0;
        _t2 = (((_b[0] - _a[0]) * (_d[1] - _c[1])) - ((_b[1] - _a[1]) * (_d[0] - _c[0])));
        WriteLog(string.Format("t1 = {0} , t2 = {1} , t3 = {2}", _t1, _t2, _t3));

        // Parallel or degenerate lines return false, leaving _t3 at 0.
        if (_t2 == 0)
        {
            return false;
        }

        _t1 = (((_a[1] - _c[1]) * (_d[0] - _c[0])) - ((_a[0] - _c[0]) * (_d[1] - _c[1])));
        _t3 = (_t1 / _t2);

        WriteLog(string.Format("t1 = {0} , t2 = {1} , t3 = {2}", _t1, _t2, _t3));
        if (0 < _t3 && _t3 < 1)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Returns a + (b − a)·_t3 using the _t3 left by the last XYCrossCheck.
    /// </summary>
    private double[] FindCrossXY(double[] _a, double[] _b)
    {
        double _x3 = _a[0] + ((_b[0] - _a[0]) * _t3);
        double _y3 = _a[1] + ((_b[1] - _a[1]) * _t3);
        return new double[] { _x3, _y3 };
    }

    /// <summary>
    /// Reduces the four quadrilateral points (left, top, right, bottom) to one point. For a
    /// bounding box of aspect 3 or more it tries the intersections of opposite sides. Otherwise, or
    /// if those fall outside the box, it looks for three points sharing a rounded output
    /// coordinate, and it falls back to the mean.
    /// </summary>
    private double[] FindPoint_A(double[] _x, double[] _y)
    {
        double[] _c_xy;

        // The copies are fixed at length 4. Array.CopyTo throws if the source has more elements,
        // and missing elements stay 0.
        double[] cx = new double[4];
        _x.CopyTo(cx, 0);

        double[] cy = new double[4];
        _y.CopyTo(cy, 0);

        // x and y are sorted separately, so cx[0]/cx[3] and cy[0]/cy[3] bound the box but are not
        // paired points. _x and _y stay unsorted.
        for (int i = 0; i < cx.Length; i++)
        {
            for (int j = i + 1; j < cx.Length; j++)
            {
                if (cx[i] > cx[j])
                {
                    double tmp = cx[i];
                    cx[i] = cx[j];
                    cx[j] = tmp;
                }

                if (cy[i] > cy[j])
                {
                    double tmp = cy[i];
                    cy[i] = cy[j];
                    cy[j] = tmp;
                }
            }
        }

        double d_x = cx[3] - cx[0];
        double d_y = cy[3] - cy[0];

        double _dt = 0;

        // Ratio of the longer span to the shorter. Example: spans 30 and 10 give 3, which takes
        // the elongated path. A zero span gives infinity, and two zero spans give NaN, which fails
        // the test below.
        if (d_x > d_y)
        {
            _dt = d_x / d_y;
            WriteLog(string.Format("x / y _dt : {0}", _dt));
        }
        else
        {
            _dt = d_y / d_x;
            WriteLog(string.Format("y / x _dt : {0}", _dt));
        }

        if (_dt >= 3)   // 세로 또는 가로로 긴 비율의 경우면..
        {
            // A ratio from the four points that must fall strictly between 0 and 1 before the
            // first intersection is computed.
            double t1 = ((_y[3] - _y[0]) * (_x[2] - _x[1])) - ((_x[3] - _x[0]) * (_y[1] - _y[0]));
            double t2 = ((_x[2] - _x[3]) * (_y[2] - _y[1])) - ((_y[2] - _y[3]) * (_x[1] - _x[0]));
            double t3 = t1 / t2;

            WriteLog(string.Format("t1 = {0} , t2 = {1} , t3 = {2}", t1, t2, t3));

            if (0 < t3 && t3 < 1)
            {
                // Determinant form of the intersection of the line through points 0 and 1 with the
                // line through points 3 and 2.
                double __t1 = (_x[0] - _x[1]) * (_y[3] - _y[2]) - (_y[0] - _y[1]) * (_x[3] - _x[2]);
                double __t2 = (_x[0] * _y[1] - _y[0] * _x[1]) * (_x[3] - _x[2]) - (_x[0] - _x[1]) * (_x[3] * _y[2] - _y[3] * _x[2]);
                double __t3 = (_x[0] * _y[1] - _y[0] * _x[1]) * (_y[3] - _y[2]) - (_y[0] - _y[1]) * (_x[3] * _y[2] - _y[3] * _x[2]);

                _c_xy = new double[] { __t2 / __t1, __t3 / __t1 };
                WriteLog(string.Format("_c_xy, x {0},  y : {1}", _c_xy[0], _c_xy[1]));

                // The intersection is used only if it lies inside the points' bounding box, edges
                // included.
                if (cx[0] <= _c_xy[0] && _c_xy[0] <= cx[3] && cy[0] <= _c_xy[1] && _c_xy[1] <= cy[3])
                {
                    return _c_xy;
                }
            }

            t1 = 0; t2 = 0; t3 = 0;
            // Same steps for the other pair of opposite sides: the lines through points 0–3 and
            // 1–2.
            double _ct1 = (_y[1] - _y[0]) * (_x[3] - _x[0]) - (_x[1] - _x[0]) * (_y[3] - _y[0]);
            double _ct2 = (_x[2] - _x[1]) * (_y[3] - _y[0]) - (_y[2] - _y[1]) * (_x[3] - _x[0]);
            double _ct3 = _ct1 / _ct2;

            WriteLog(string.Format("_ct1 = {0} , _ct2 = {1} , _ct3 = {2}", _ct1, _ct2, _ct3));

            if (0 < _ct3 && _ct3 < 1)
            {
                double _ct1_ = (_x[0] - _x[3]) * (_y[1] - _y[2]) - (_y[0] - _y[3]) * (_x[1] - _x[2]);
                double _ct2_ = (_x[0] * _y[3] - _y[0] * _x[3]) * (_x[1] - _x[2]) - (_x[0] - _x[3]) * (_x[1] * _y[2] - _y[1] * _x[2]);
                double _ct3_ = (_x[0] * _y[3] - _y[0] * _x[3]) * (_y[1] - _y[2]) - (_y[0] - _y[3]) * (_x[1] * _y[2] - _y[1] * _x[2]);

                WriteLog(string.Format("{0}", _ct3_));

                _c_xy = new double[] { _ct2_ / _ct1_, _ct3_ / _ct1_ };
                WriteLog(string.Format("_c_xy_2, x {0},  y : {1}", _c_xy[0], _c_xy[1]));

                if (cx[0] <= _c_xy[0] && _c_xy[0] <= cx[3] && cy[0] <= _c_xy[1] && _c_xy[1] <= cy[3])
                {
                    return _c_xy;
                }
            }
        }
        // Each point is rounded to whole output units, and co_x[i] counts how many of the four
        // share point i's rounded x, itself included.
        int[] co_x = new int[4];
        int[] o_x = new int[] { ConvertPP(_x[0], 0), ConvertPP(_x[1], 0), ConvertPP(_x[2], 0), ConvertPP(_x[3], 0) };

        for (int i = 0; i < o_x.Length; i++)
        {
            int co = o_x[i];
            for (int j = 0; j < o_x.Length; j++)
            {
                if (co == o_x[j])
                {
                    co_x[i] += 1;
                }
            }
        }

        int[] co_y = new int[4];
        int[] o_y = new int[] { ConvertPP(_y[0], 1), ConvertPP(_y[1], 1), ConvertPP(_y[2], 1), ConvertPP(_y[3], 1) };
        for (int i = 0; i < o_y.Length; i++)
        {
            int co = o_y[i];
            for (int j = 0; j < o_y.Length; j++)
            {
                if (co == o_y[j])
                {
                    co_y[i] += 1;
                }
            }
        }

        double x_this = 0;
        double y_this = 0;
        bool _bx = false;
        bool _by = false;
        // A count above 2 means at least three points agree. The first such index supplies the raw
        // input-screen value, not the rounded one.
        for (int i = 0; i < co_x.Length; i++)
        {
            if (co_x[i] > 2)
            {
                _bx = true;
                x_this = _x[i];
                break;
            }
        }

        for (int i = 0; i < co_y.Length; i++)
        {
            if (co_y[i] > 2)
            {
                _by = true;
                y_this = _y[i];
                break;
            }
        }

        // Only when both axes have such a majority is it returned. Otherwise the result is the
        // mean of all four points, in input-screen units.
        if (!_bx || !_by)
        {
            return FindPoint(_x, _y, true);
        }
        else
        {
            WriteLog(string.Format("Return Duplication Point XY : {0}, {1}", x_this, y_this));
            double[] _dc = new double[] { x_this, y_this };
            return _dc;
        }
    }

    /// <summary>
    /// Euclidean distance between two points given as {x, y} arrays.
    /// </summary>
    private double Distance(double[] x1y1, double[] x2y2)
    {
        double x_p = (x2y2[0] - x1y1[0]) * (x2y2[0] - x1y1[0]);
        double y_p = (x2y2[1] - x1y1[1]) * (x2y2[1] - x1y1[1]);

        return Math.Sqrt(x_p + y_p);
    }

    private double Distance(double x1, double y1, double x2, double y2)
    {
        double x_p = (x2 - x1) * (x2 - x1);
        double y_p = (y2 - y1) * (y2 - y1);

        return Math.Sqrt(x_p + y_p);
    }

    /// <summary>
    /// Hypotenuse of a w × h rectangle.
    /// </summary>
    private double Diagonal(double w, double h)
    {
        double wp = w * w;
        double hp = h * h;

        return Math.Sqrt(wp + hp);
    }
    
    /// <summary>
    /// Intersects circles of radius a, b, c and d (elements 0..3) centred on corners 0..3. The
    /// pairs are: a/d on the bottom edge into [0,1], b/c on the top edge into [2,3], a/b on the
    /// left edge into [4,5], and d/c on the right edge into [6,7]. Example: _sw = 4, _sh = 3 with
    /// exact distances from (1,1) (√2, √5, √13, √10) gives (1,1) in all four slots.
    /// </summary>
    private double[] FindCircleCircleIntersections(double[] a, double p)
    {
        double[] _line = a;

        double dd_w = _swp;     // screen width power..
        double dd_h = _shp;     // screen height power..

        double _w = _sw;          // screen width..
        double _h = _sh;          // screen height..
        
        // Squares are taken before p is added, so this call uses the radii as they arrived. The
        // mutation below changes the caller's array and affects only later calls.
        double long_1 = _line[0] * _line[0];    // a2
        double long_2 = _line[1] * _line[1];    // b2
        double long_3 = _line[2] * _line[2];    // c2
        double long_4 = _line[3] * _line[3];    // d2

        for (int i = 0; i < _line.Length; i++)
        {
            _line[i] = _line[i] + p;
        }

        double da = 0; double db = 0; double dx = 0; double dy = 0;

        double[] x_y = new double[8];

        /**************************************/
        da = 0; db = 0; dx = 0; dy = 0;
        // With d = W, the foot of the common chord lies (a² − d² + W²)/(2W) from the first centre.
        // Abs inside the square root keeps non-meeting circles from producing NaN.
        double xl_p = ((long_1 - long_4) + dd_w);    // _p al ---  ld = bc
        da = 2 * _w;
        dx = xl_p / da;
        dy = Math.Sqrt(Math.Abs(long_1 - (dx * dx)));

        double _l_p = dy;

        x_y[0] = Math.Abs(dx);
        x_y[1] = Math.Abs(_l_p);
        /**************************************/

        /**************************************/
        da = 0; db = 0; dx = 0; dy = 0;
        double at_p = ((long_2 - long_3) + dd_w);
        da = 2 * _w;
        dx = at_p / da;
        _l_p = Math.Sqrt(Math.Abs(long_2 - (dx * dx)));

        x_y[2] = Math.Abs(dx);
        // The top-edge circles are centred at y = _sh, so the chord half-length is measured down
        // from _h.
        x_y[3] = Math.Abs(_h - _l_p);
        /**************************************/

        /***************************************/
        db = 0; da = 0; dx = 0; dy = 0;
        double ht_p = ((long_1 - long_2) + dd_h);
        da = 2 * _h;
        dx = ht_p / da;
        dy = Math.Sqrt(Math.Abs(long_1 - (dx * dx)));

        // On the left edge the distance along the edge is y and the chord half-length is x, so the
        // two are stored swapped.
        x_y[4] = Math.Abs(dy);
        x_y[5] = Math.Abs(dx);
        /***************************************/

        /***************************************/

        db = 0; da = 0; dx = 0; dy = 0;
        double oo_d = ((long_4 - long_3) + dd_h);
        da = 2 * _h;
        dx = oo_d / da;
        dy = Math.Sqrt(Math.Abs(long_4 - (dx * dx)));
        // Right-edge circles are centred at x = _w, so x is measured back from it.
        _l_p = _w - dy;

        x_y[6] = Math.Abs(_l_p);
        x_y[7] = Math.Abs(dx);
        /***************************************/

        return x_y;
    }

    /// <summary>
    /// General two-circle intersection with both radii enlarged by _p. If the circles don't meet,
    /// Math.Sqrt gets a negative argument and returns NaN. Coincident centres divide by zero.
    /// </summary>
    private double[] FindCircleCircleIntersections(double _x1, double _y1, double _r1, double _x2, double _y2, double _r2, double _p, double c)
    {
        _r1 = _r1 + _p; _r2 = _r2 + _p;

        double _d1 = _x2 - _x1;
        double _d2 = _y2 - _y1;

        double _r = Math.Sqrt((_d1 * _d1) + (_d2 * _d2));

        double a1 = _r1 * _r1;
        double a2 = _r2 * _r2;

        double _a = 0;

        // Distance from the first centre, along the line between centres, to the midpoint of the
        // common chord. The two candidates lie on either side of that midpoint.
        _a = (((_r * _r) + a1 - a2) / (2 * _r));

        double _x3 = _x1 + ((_d1 * _a / _r)) + ((_d2 / _r) * Math.Sqrt(a1 - (_a * _a)));
        double _y3 = _y1 + ((_d2 * _a / _r)) - ((_d1 / _r) * Math.Sqrt(a1 - (_a * _a)));

        double _x4 = _x1 + ((_d1 * _a / _r)) - ((_d2 / _r) * Math.Sqrt(a1 - (_a * _a)));
        double _y4 = _y1 + ((_d2 * _a / _r)) + ((_d1 / _r) * Math.Sqrt(a1 - (_a * _a)));

        double out_x = 0;
        double out_y = 0;

        // c picks one candidate: 0 the larger x, 1 the smaller y, 2 the smaller x, 3 the larger y.
        // Any other c returns (0,0). Example: centres (0,0) and (8,0), radii 5: the candidates are
        // (4,−3) and (4,3), and c = 1 gives (4,−3).
        if (c == 0)
        {
            if (_x3 >= _x4)
            {
                out_x = _x3;
                out_y = _y3;
            }
            else
            {
                out_x = _x4;
                out_y = _y4;
            }
        }
        else if (c == 1)
        {
            if (_y3 >= _y4)
            {
                out_x = _x4;
                out_y = _y4;
            }
            else
            {
                out_x = _x3;
                out_y = _y3;
            }
        }
        else if (c == 2)
        {
            if (_x3 >= _x4)
            {
                out_x = _x4;
                out_y = _y4;
            }
            else
            {
                out_x = _x3;
                out_y = _y3;
            }
        }
        else if (c == 3)
        {
            if (_y3 >= _y4)
            {
                out_x = _x3;
                out_y = _y3;
            }
            else
            {
                out_x = _x4;
                out_y = _y4;
            }
        }


        double[] xy_d = new double[] { out_x, out_y };
        return xy_d;
    }

    /// <summary>
    /// Turns four relative corner values into distances, then widens them until they are
    /// geometrically consistent. The closest corner sets the common offset, and each pair of
    /// distances to the ends of an edge is raised to at least that edge's length. Diagonal pairs
    /// are raised toward the diagonal.
    /// </summary>
    private double[] DataProcessing(double a, double b, double c, double d, double s, double w, double h)
    {
        double[] l = new double[] { a, b, c, d };

        // 큰수에 위치 추출...
        double[] o_d = new double[] { a, b, c, d };

        // t tracks original indices through the sort, so t[0] is the corner with the smallest
        // value. On ties it keeps the earlier index.
        int[] t = new int[] { 0, 1, 2, 3 };

        for (int i = 0; i < o_d.Length; i++)
        {
            for (int j = i + 1; j < o_d.Length; j++)
            {
                if (o_d[i] > o_d[j])
                {
                    double ld = o_d[i];
                    o_d[i] = o_d[j];
                    o_d[j] = ld;

                    int lt = t[i];
                    t[i] = t[j];
                    t[j] = lt;
                }
            }
        }

        // Nonzero values become l·(1 + o_x) + o_y. Zeros, such as the reference value ClickDebug
        // produces, stay 0.
        if (m_nDisplayType == 1)
        {
            double o_x = SingletonA<Config>.Instance.GetValueDouble("op", 0);       // option 1 x value..
            double o_y = SingletonA<Config>.Instance.GetValueDouble("op", 1);

            for (int i = 0; i < l.Length; i++)
            {
                if (l[i] != 0)
                {
                    l[i] = l[i] + (o_x * l[i] + o_y);
                }
            }
        }
        else
        {
            double o_x = SingletonA<Config>.Instance.GetValueDouble("op1", 0);       // option 1 x value..
            double o_y = SingletonA<Config>.Instance.GetValueDouble("op1", 1);

            for (int i = 0; i < l.Length; i++)
            {
                if (l[i] != 0)
                {
                    l[i] = l[i] + (o_x * l[i] + o_y);
                }
            }
        }

        for (int i = 0; i < l.Length; i++)
        {
            // Converts to distance by multiplying by speed of sound, the x ratio and 1000.
            // ClickDebug divides by the same factors.
            l[i] = l[i] * _spv * _xv * 1000;        // x 1000 --> distance..
        }

        double _x = 0;
        double _y = 0;

        // Portrait: the first offset is half of width minus the value at the corner across the
        // width from the closest one, added to all four.
        if (w < h)
        {
            // Corners 0/3 share the bottom edge and 1/2 the top, hence the mapping 0→3, 1→2, 2→1,
            // 3→0.
            if (t[0] == 0)
            {
                _x = (w - l[3]) * 0.5f;
            }
            else if (t[0] == 1)
            {
                _x = (w - l[2]) * 0.5f;
            }
            else if (t[0] == 2)
            {
                _x = (w - l[1]) * 0.5f;
            }
            else if (t[0] == 3)
            {
                _x = (w - l[0]) * 0.5f;
            }

            for (int i = 0; i < l.Length; i++)
            {
                l[i] += _x;
            }

            _x = 0; _y = 0;
            // Adding half the shortfall to every value raises this pair's sum exactly to the edge
            // length. Example: w = 100 and a sum of 80 gives +10 each, so the sum becomes 100.
            _y = l[0] + l[3];
            if (_y < w)
            {
                _x = (w - _y) * 0.5f;
                for (int i = 0; i < l.Length; i++)
                {
                    l[i] += _x;
                }
            }

            _x = 0f; _y = 0f;
            _y = l[1] + l[2];
            if (_y < w)
            {
                _x = (w - _y) * 0.5f;

                for (int i = 0; i < l.Length; i++)
                {
                    l[i] += _x;
                }
            }

            _x = 0; _y = 0f;
            _y = l[0] + l[1];
            if (_y < h)
            {
                _x = (h - _y) * 0.5f;

                for (int i = 0; i < l.Length; i++)
                {
                    l[i] += _x;
                }
            }

            _x = 0; _y = 0f;
            _y = l[3] + l[2];
            if (_y < h)
            {
                _x = (h - _y) * 0.5f;

                for (int i = 0; i < l.Length; i++)
                {
                    l[i] += _x;
                }
            }

            _x = 0; _y = 0f;
            // For diagonal pairs only 0.4 of the shortfall is added, so each sum rises by 0.8 of
            // it. The pair through the closest corner is checked first.
            if (t[0] == 0 || t[0] == 2)
            {
                _y = l[0] + l[2];

                if (_y < _sdf)
                {
                    _x = (_sdf - _y) * 0.4;

                    for (int i = 0; i < l.Length; i++)
                    {
                        l[i] += _x;
                    }
                }

                _x = 0f; _y = 0f;
                _y = l[1] + l[3];

                if (_y < _sdf)
                {
                    _x = (_sdf - _y) * 0.4;

                    for (int i = 0; i < l.Length; i++)
                    {
                        l[i] += _x;
                    }
                }
            }
            else if (t[0] == 1 || t[0] == 3)
            {
                _y = l[1] + l[3];
                if (_y < _sdf)
                {
                    _x = (_sdf - _y) * 0.4;

                    for (int i = 0; i < l.Length; i++)
                    {
                        l[i] += _x;
                    }
                }

                _x = 0f; _y = 0f;
                _y = l[0] + l[2];
                if (_y < _sdf)
                {
                    _x = (_sdf - _y) * 0.4;

                    for (int i = 0; i < l.Length; i++)
                    {
                        l[i] += _x;
                    }
                }
            }
        }
        else
        {
            // Landscape mirrors the portrait branch with height first: the opposite corner along
            // the height is 0→1, 1→0, 2→3, 3→2.
            if (t[0] == 0)
            {
                _x = (h - l[1]) * 0.5f;
            }
            else if (t[0] == 1)
            {
                _x = (h - l[0]) * 0.5f;
            }
            else if (t[0] == 2)
            {
                _x = (h - l[3]) * 0.5f;
            }
            else if (t[0] == 3)
            {
                _x = (h - l[2]) * 0.5f;
            }

            for (int i = 0; i < l.Length; i++)
            {
                l[i] += _x;
            }

            _x = 0; _y = 0;
            _y = l[0] + l[1];

            if (_y < h)
            {
                _x = (h - _y) * 0.5f;
                for (int i = 0; i < l.Length; i++)
                {
                    l[i] += _x;
                }
            }

            _x = 0f; _y = 0f;
            _y = l[3] + l[2];

            if (_y < h)
            {
                _x = (h - _y) * 0.5f;

                for (int i = 0; i < l.Length; i++)
                {
                    l[i] += _x;
                }
            }

            _x = 0; _y = 0f;
            _y = l[0] + l[3];

            if (_y < w)
            {
                _x = (w - _y) * 0.5f;

                for (int i = 0; i < l.Length; i++)
                {
                    l[i] += _x;
                }
            }

            _x = 0; _y = 0f;
            _y = l[1] + l[2];

            if (_y < w)
            {
                _x = (w - _y) * 0.5f;

                for (int i = 0; i < l.Length; i++)
                {
                    l[i] += _x;
                }
            }

            _x = 0; _y = 0f;

            if (t[0] == 0 || t[0] == 2)
            {
                _y = l[0] + l[2];
                if (_y < _sdf)
                {
                    _x = (_sdf - _y) * 0.4;

                    for (int i = 0; i < l.Length; i++)
                    {
                        l[i] += _x;
                    }
                }

                _x = 0f; _y = 0f;
                _y = l[1] + l[3];
                if (_y < _sdf)
                {
                    _x = (_sdf - _y) * 0.4;

                    for (int i = 0; i < l.Length; i++)
                    {
                        l[i] += _x;
                    }
                }
            }
            else if (t[0] == 1 || t[0] == 3)
            {
                _y = l[1] + l[3];
                if (_y < _sdf)
                {
                    _x = (_sdf - _y) * 0.4;

                    for (int i = 0; i < l.Length; i++)
                    {
                        l[i] += _x;
                    }
                }

                _x = 0f; _y = 0f;
                _y = l[0] + l[2];
                if (_y < _sdf)
                {
                    _x = (_sdf - _y) * 0.4;
                    for (int i = 0; i < l.Length; i++)
                    {
                        l[i] += _x;
                    }
                }
            }
        }
        return l;
    }

    /// <summary>
    /// Builds corner values for a point in output pixels and solves them back through MathFour. px
    /// and py are round(a)·_pp, using _pp as held on entry, plus the raw config offsets in
    /// input-screen units.
    /// </summary>
    internal double[] ClickDebug(double[] a)
    {
        double dw = _sw / _pp;
        double dh = _sh / _pp;
        double _x = 0;
        double _y = 0;

        double px = _sw * (Math.Round(a[0])) / dw;
        double py = _sh * (Math.Round(a[1])) / dh;

        if (m_nDisplayType == 1)
        {
            double p_width = SingletonA<Config>.Instance.GetValueDouble("mn", 0);   // pp number 01
            _pp = p_width / 1080;

            dw = _sw / _pp;

            double p_height = SingletonA<Config>.Instance.GetValueDouble("mn", 1);       // pp number 2..
            _pp = p_height / 1920;

            dh = _sh / _pp;

            _x = SingletonA<Config>.Instance.GetValueDouble("offset_2", 0);
            _y = SingletonA<Config>.Instance.GetValueDouble("offset_2", 1);
        }
        else
        {
            dw = _sw / _pp;
            dh = _sh / _pp;

            _x = SingletonA<Config>.Instance.GetValueDouble("offset_1", 0);
            _y = SingletonA<Config>.Instance.GetValueDouble("offset_1", 1);
        }

        px = px + _x;
        py = py + _y;

        // Distances to corners 0..3 in the same order DataProcessing assumes.
        double c1 = Distance(px, py, 0, 0);
        double c2 = Distance(px, py, 0, _sh);
        double c3 = Distance(px, py, _sw, _sh);
        double c4 = Distance(px, py, _sw, 0);

        double[] zsd = new double[] { c1, c2, c3, c4 };
        double[] cv = new double[] { c1, c2, c3, c4 };
        // The tags travel with the distances through the sort, so zv[0] identifies the closest
        // corner.
        int[] zv = new int[] { 48, 49, 50, 51 };

        for (int i = 0; i < cv.Length; i++)
        {
            for (int j = i + 1; j < cv.Length; j++)
            {
                if (cv[i] > cv[j])
                {
                    double lt = cv[i];
                    cv[i] = cv[j];
                    cv[j] = lt;

                    int xzl = zv[i];
                    zv[i] = zv[j];
                    zv[j] = xzl;
                }
            }
        }

        for (int i = 0; i < zsd.Length; i++)
        {
            // Inverse of DataProcessing's scaling, turning distance back into the measured value.
            zsd[i] = ((zsd[i] / _spv) / _xv) * 0.001f;
        }

        double zrt = 0;
        if (zv[0] == 48)
        {
            zrt = zsd[0];
        }
        else if (zv[0] == 49)
        {
            zrt = zsd[1];
        }
        else if (zv[0] == 50)
        {
            zrt = zsd[2];
        }
        else if (zv[0] == 51)
        {
            zrt = zsd[3];
        }

        // Subtracting the closest corner's value makes it 0 and leaves the others as relative
        // values, which are then rounded. Example: scaled values 1.41, 2.24, 3.61, 3.16 with
        // corner 0 closest give 0, 1, 2, 2.
        for (int i = 0; i < zsd.Length; i++)
        {
            zsd[i] = zsd[i] - zrt;
            zsd[i] = Math.Round(zsd[i]);
        }

        string u = string.Format("C1 : {0}, C2 : {1}, C3 : {2}, C4 {3}",
                                                        zsd[0], zsd[1], zsd[2], zsd[3]);

        WriteLog(u);
        return MathFour(zsd);        
    }
}
