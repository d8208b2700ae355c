// Stand-in for the launcher's sensor-math DLL (FentadorMath.NewMath): turns the arrival times of a shot's
// sound at the four sensors in the screen's corners into the screen point that was hit.
//
// Sensor config (SetSetting, Warning.m_json): {"width":mm,"height":mm,"resolution":[px,px],"offset":[px,px]}:
// the rectangle whose corners hold the sensors C1 (0,0) top-left, C2 (0,H) bottom-left, C3 (W,H) bottom-right
// and C4 (W,0) top-right (y down), the screen's resolution over that rectangle, and the offset in pixels.
// Times are microseconds, relative (the moment of the shot is unknown): x, y and that unknown common delay
// are solved by Gauss-Newton over the four times. The speed of sound is 331.3 + 0.606 * temp m/s.
// convert_point is the point in pixels, y from the top; convert_offset is the config's offset.
// inch and subType (the setting's type and subtype_n) choose nothing here.
using System;
using System.Globalization;
using System.Net.Json;

namespace FentadorMath
{
    public class Point
    {
        public double x;
        public double y;
    }

    public class NewMath
    {
        public Point convert_point = new Point();
        public Point convert_offset = new Point();

        private double width, height, resolutionX, resolutionY;

        public void SetSetting(JsonObject setting)
        {
            var json = (JsonObjectCollection)setting;
            width = Number(json["width"]);
            height = Number(json["height"]);
            resolutionX = Number(((JsonArrayCollection)json["resolution"])[0]);
            resolutionY = Number(((JsonArrayCollection)json["resolution"])[1]);
            convert_offset.x = Number(((JsonArrayCollection)json["offset"])[0]);
            convert_offset.y = Number(((JsonArrayCollection)json["offset"])[1]);
        }

        public void NewFiguresStart(int a, int b, int c, int d, double temp, int inch, int subType)
        {
            double speed = (331.3 + 0.606 * temp) / 1000;   // mm/µs
            double[] sx = { 0, 0, width, width }, sy = { 0, height, height, 0 };
            double[] r = { a * speed, b * speed, c * speed, d * speed };   // distances less the unknown common one

            // unknowns: x, y and the distance k the sound ran before the first sensor heard it: |p - s_i| = r_i + k
            double x = width / 2, y = height / 2, k = 0;
            for (int i = 0; i < 4; i++) k += (Distance(x - sx[i], y - sy[i]) - r[i]) / 4;
            for (int n = 0; n < 30; n++)
            {
                var m = new double[3, 4];   // normal equations JᵀJ | Jᵀf
                for (int i = 0; i < 4; i++)
                {
                    double dist = Math.Max(Distance(x - sx[i], y - sy[i]), 1e-9);
                    double[] row = { (x - sx[i]) / dist, (y - sy[i]) / dist, -1 };
                    double f = dist - r[i] - k;
                    for (int p = 0; p < 3; p++)
                    {
                        for (int q = 0; q < 3; q++) m[p, q] += row[p] * row[q];
                        m[p, 3] += row[p] * f;
                    }
                }
                var step = Solve(m);
                if (step == null) break;
                x -= step[0]; y -= step[1]; k -= step[2];
                if (Math.Abs(step[0]) + Math.Abs(step[1]) < 1e-6) break;
            }

            convert_point.x = x * resolutionX / width;
            convert_point.y = y * resolutionY / height;
        }

        private static double Distance(double dx, double dy) => Math.Sqrt(dx * dx + dy * dy);

        private static double Number(JsonObject value) => Convert.ToDouble(value.GetValue(), CultureInfo.InvariantCulture);

        // Gauss-Jordan with partial pivoting on a 3x4 augmented matrix; null when singular.
        private static double[] Solve(double[,] m)
        {
            for (int col = 0; col < 3; col++)
            {
                int pivot = col;
                for (int row = col + 1; row < 3; row++)
                    if (Math.Abs(m[row, col]) > Math.Abs(m[pivot, col])) pivot = row;
                if (Math.Abs(m[pivot, col]) < 1e-12) return null;
                for (int j = 0; j < 4; j++) (m[col, j], m[pivot, j]) = (m[pivot, j], m[col, j]);
                for (int row = 0; row < 3; row++)
                {
                    if (row == col) continue;
                    double factor = m[row, col] / m[col, col];
                    for (int j = col; j < 4; j++) m[row, j] -= factor * m[col, j];
                }
            }
            return new[] { m[0, 3] / m[0, 0], m[1, 3] / m[1, 1], m[2, 3] / m[2, 2] };
        }
    }
}
