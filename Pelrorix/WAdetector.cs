using System;
using System.Drawing;
using System.IO;
using System.Numerics;

namespace Pelrorix
{
	/// <summary>
	/// Optical flow from the Watson-Ahumada (1985) model of human visual-motion sensing,
	/// computed in the frequency domain.
	/// </summary>
	public class WAdetector
	{
		/// <summary>Sampling rate of the model's clock, in Hz; each frame is held for two samples.</summary>
		private const double fr = 80;
		/// <summary>Number of sensor orientations.</summary>
		private const int N = 10;

		/// <summary>
		/// Creates a detector.
		/// </summary>
		public WAdetector()
		{
		}

		/// <summary>
		/// Computes the optical flow of a sequence of frames.
		/// Returns [y,x,0] = vx (right), [y,x,1] = vy (down), in pixels per second of the model's clock
		/// (one pixel a frame reads 40), and [y,x,2] = the weight of the strongest sensor.
		/// </summary>
		public float[,,] WAComputeOpticalFlow(string[] filenames)
		{
			// Every frame is read at the size of the first. An empty array fails at rfLum[0].
			int n = filenames.Length;
			double[][,] rfLum = new double[n][,];
			double dMean = 0;
			for (int j = 0; j < n; j++)
			{
				using (Bitmap B = new Bitmap(filenames[j]))
				{
					rfLum[j] = new double[B.Height, B.Width];
					for (int y = 0; y < B.Height; y++)
					{
						for (int x = 0; x < B.Width; x++)
						{
							Color c = B.GetPixel(x, y);
							rfLum[j][y, x] = (c.R + c.G + c.B) / 3.0;
							dMean += rfLum[j][y, x];
						}
					}
				}
			}
			int h = rfLum[0].GetLength(0), w = rfLum[0].GetLength(1);
			// One mean over all frames is subtracted, so the zero-frequency term carries no
			// luminance offset.
			dMean /= (double)n * h * w;

			// stimulus I(y,x,t), zero-padded and centred in y and x
			int ny = Pow2(h), nx = Pow2(w), nt = Math.Max(64, Pow2(2 * n));
			// FFT needs powers of two. The image sits at oy, ox inside the padding, and the
			// outputs are sampled back from there.
			int oy = (ny - h) / 2, ox = (nx - w) / 2;
			Complex[] S = new Complex[ny * nx * nt];
			for (int j = 0; j < n; j++)
				for (int y = 0; y < h; y++)
					for (int x = 0; x < w; x++)
						S[((y + oy) * nx + x + ox) * nt + 2 * j] = S[((y + oy) * nx + x + ox) * nt + 2 * j + 1] = rfLum[j][y, x] - dMean;
			for (int t = 0; t < nt; t++)
				FFT2(S, ny, nx, nt, t, -1);
			for (int p = 0; p < ny * nx; p++)
				FFT(S, p * nt, 1, nt, -1);

			// Cell size step = 2^L. For example, 256 px gives L = 3, step 8 and 32 cells, and 128
			// px gives step 4, also 32 cells. k = 0.25/step cycles per pixel is the sensors'
			// spatial peak, and a scales the Gaussian width to k.
			int L = Math.Clamp((int)Math.Round(Math.Log2(Math.Max(h, w))) - 5, 0, 3);
			int step = 1 << L, oh = h / step, ow = w / step;
			double k = 0.25 / step, a = Math.Pow(0.795 * Math.PI / k, 2);

			// peak of each sensor's response over the temporal frequencies ft <= 0
			double[,,] b1 = new double[oh, ow, N], b3 = new double[oh, ow, N], rfBest = new double[oh, ow, N];
			Complex[] R = new Complex[ny * nx];
			// Only ft <= 0 is visited. t = 0 (ft = 0) comes first, so it always seeds rfBest.
			for (int t = 0; t < nt; t++)
			{
				double ft = Freq(t, nt) * fr;
				if (ft > 0)
					continue;
				Complex Ht = H(ft);
				for (int i = 0; i < N; i++)
				{
					double sx = Math.Cos(2 * Math.PI * i / N), sy = Math.Sin(2 * Math.PI * i / N);
					for (int y = 0; y < ny; y++)
					{
						for (int x = 0; x < nx; x++)
						{
							double fy = Freq(y, ny), fx = Freq(x, nx);
							double g = Math.Exp(-a * ((fx - k * sx) * (fx - k * sx) + (fy - k * sy) * (fy - k * sy)))
								+ Math.Exp(-a * ((fx + k * sx) * (fx + k * sx) + (fy + k * sy) * (fy + k * sy)));
							// For ft < 0 the factor is 2 where f·s > 0 and 0 where f·s < 0; at ft
							// = 0 it is 1. A pattern moving at v has its energy on ft = -f·v, so
							// sensor i keeps motion with a positive component along (sx, sy).
							R[y * nx + x] = S[(y * nx + x) * nt + t] * Ht * g * (1 - Math.Sign(fx * sx + fy * sy) * Math.Sign(ft));
						}
					}
					FFT2(R, ny, nx, 1, 0, 1);
					for (int y = 0; y < oh; y++)
					{
						for (int x = 0; x < ow; x++)
						{
							// The peak is chosen on the response divided by the temporal gain
							// |H(ft)|. b1 keeps the raw response and b3 the ft at which it peaked.
							double r = R[(y * step + oy) * nx + x * step + ox].Magnitude, dRatio = r / Ht.Magnitude;
							if (t == 0 || dRatio > rfBest[y, x, i])
							{
								rfBest[y, x, i] = dRatio;
								b1[y, x, i] = r;
								b3[y, x, i] = ft;
							}
						}
					}
				}
			}

			// velocity: weighted least squares over the five orientations around the strongest
			float[,,] rfFlow = new float[oh, ow, 3];
			for (int y = 0; y < oh; y++)
			{
				for (int x = 0; x < ow; x++)
				{
					int m = 0;
					// m is the strongest orientation; ties keep the lowest index.
					for (int i = 1; i < N; i++)
						if (b1[y, x, i] > b1[y, x, m])
							m = i;
					double sxx = 0, sxy = 0, syy = 0, bx = 0, by = 0;
					// Each orientation q gives one equation c*vx + s*vy = -ft/k, from ft = -k s·v,
					// weighted by b1 squared. Example: 1 px right a frame is 40 px/s; with k =
					// 1/32 and nt = 64, sensor 0 peaks at ft = -1.25 Hz, and 1.25 * 32 = 40.
					for (int j = m - 2; j <= m + 2; j++)
					{
						// Wraps around: for m = 0 this takes 8, 9, 0, 1, 2.
						int q = (j + N) % N;
						double c = Math.Cos(2 * Math.PI * q / N), s = Math.Sin(2 * Math.PI * q / N);
						double wgt = b1[y, x, q] * b1[y, x, q];
						sxx += wgt * c * c;
						sxy += wgt * c * s;
						syy += wgt * s * s;
						bx -= wgt * c * b3[y, x, q] / k;
						by -= wgt * s * b3[y, x, q] / k;
					}
					// det is zero when fewer than two of the five orientations respond. The
					// velocity then stays 0 and only the weight is set.
					double det = sxx * syy - sxy * sxy;
					if (det != 0)
					{
						// Cramer's rule on the 2x2 normal equations.
						rfFlow[y, x, 0] = (float)((bx * syy - by * sxy) / det);
						rfFlow[y, x, 1] = (float)((by * sxx - bx * sxy) / det);
					}
					rfFlow[y, x, 2] = (float)b1[y, x, m];
				}
			}
			return rfFlow;
		}

		/// <summary>
		/// Computes the motion between each pair of consecutive frames (the leading non-null entries of filenames),
		/// quantized with QP, and writes the quantization levels to motionFile + ".txt".
		/// </summary>
		public float[][,,] WAComputeOpticalFlow(string[] filenames, string root, int QP, string motionFile)
		{
			// Counting stops at the first null. One name gives no pairs and an empty file.
			int n = 0;
			while (n < filenames.Length && filenames[n] != null)
				n++;
			float[][,,] rfMotion = new float[n - 1][,,];
			using (StreamWriter W = new StreamWriter(motionFile + ".txt"))
			{
				for (int p = 0; p < n - 1; p++)
				{
					// Each pair is analysed on its own as a two-frame sequence.
					rfMotion[p] = WAComputeOpticalFlow(new string[] { filenames[p], filenames[p + 1] });
					// Header line naming the pair, followed by one "y x levelX levelY" line per
					// cell.
					W.WriteLine(root + p + " " + root + (p + 1));
					for (int y = 0; y < rfMotion[p].GetLength(0); y++)
					{
						for (int x = 0; x < rfMotion[p].GetLength(1); x++)
						{
							// Math.Round rounds halves to even: 34 with QP 4 is 8.5, giving level
							// 8, stored back as 32.
							int iLevelX = (int)Math.Round(rfMotion[p][y, x, 0] / QP);
							int iLevelY = (int)Math.Round(rfMotion[p][y, x, 1] / QP);
							rfMotion[p][y, x, 0] = iLevelX * QP;
							rfMotion[p][y, x, 1] = iLevelY * QP;
							W.WriteLine(y + " " + x + " " + iLevelX + " " + iLevelY);
						}
					}
				}
			}
			return rfMotion;
		}

		/// <summary>
		/// Draws a flow field ([y,x,0] = x component, [y,x,1] = y component, downward) as black arrows on white,
		/// 16 pixels per cell, the longest arrow one cell long.
		/// </summary>
		public static Bitmap Quiver(float[,,] data)
		{
			int h = data.GetLength(0), w = data.GetLength(1);
			// If all vectors are zero, dLongest stays 0, but every cell is skipped, so nothing
			// divides by it.
			double dLongest = 0;
			for (int y = 0; y < h; y++)
				for (int x = 0; x < w; x++)
					dLongest = Math.Max(dLongest, Math.Sqrt(data[y, x, 0] * data[y, x, 0] + data[y, x, 1] * data[y, x, 1]));
			Bitmap B = new Bitmap(w * 16, h * 16);
			using (Graphics G = Graphics.FromImage(B))
			{
				G.Clear(Color.White);
				for (int y = 0; y < h; y++)
				{
					for (int x = 0; x < w; x++)
					{
						if (data[y, x, 0] == 0 && data[y, x, 1] == 0)
							continue;
						float dx = (float)(data[y, x, 0] * 16 / dLongest), dy = (float)(data[y, x, 1] * 16 / dLongest);
						float cx = x * 16 + 8, cy = y * 16 + 8;
						G.DrawLine(Pens.Black, cx, cy, cx + dx, cy + dy);
						// Head: two strokes from the tip back to 0.7 of the shaft, offset 0.2 of
						// its length to either side.
						G.DrawLine(Pens.Black, cx + dx, cy + dy, cx + 0.7f * dx - 0.2f * dy, cy + 0.7f * dy + 0.2f * dx);
						G.DrawLine(Pens.Black, cx + dx, cy + dy, cx + 0.7f * dx + 0.2f * dy, cy + 0.7f * dy - 0.2f * dx);
					}
				}
			}
			return B;
		}

		/// <summary>
		/// Temporal filter of the sensors.
		/// </summary>
		private static Complex H(double ft)
		{
			// ft is in Hz, with time constants 0.004 s and 0.0053 s. At ft = 0 the value is 1 -
			// 0.9 = 0.1, so the gain used as a divisor is not zero there.
			return Complex.Pow(1 + Complex.ImaginaryOne * 2 * Math.PI * ft * 0.004, -9)
				- 0.9 * Complex.Pow(1 + Complex.ImaginaryOne * 2 * Math.PI * ft * 0.0053, -10);
		}

		/// <summary>
		/// Frequency of index i of an n-point transform, in cycles per sample, in [-0.5, 0.5).
		/// </summary>
		private static double Freq(int i, int n)
		{
			// Example with n = 64: index 31 is 31/64, index 32 is -0.5, and index 63 is -1/64.
			return (i < n / 2 ? i : i - n) / (double)n;
		}

		/// <summary>
		/// Smallest power of two not below v.
		/// </summary>
		private static int Pow2(int v)
		{
			int p = 1;
			while (p < v)
				p <<= 1;
			return p;
		}

		/// <summary>
		/// 2-D FFT over (y,x) of the plane t of a[(y * nx + x) * nt + t].
		/// </summary>
		private static void FFT2(Complex[] a, int ny, int nx, int nt, int t, int sign)
		{
			// Rows run along x with stride nt, then columns along y with stride nx*nt. The inverse
			// divides by nx and then by ny.
			for (int y = 0; y < ny; y++)
				FFT(a, y * nx * nt + t, nt, nx, sign);
			for (int x = 0; x < nx; x++)
				FFT(a, x * nt + t, nx * nt, ny, sign);
		}

		/// <summary>
		/// In-place radix-2 FFT of the n values a[offset + i * stride]: sign -1 is the forward transform,
		/// e^(-2 pi i ...), sign +1 the inverse, divided by n.
		/// </summary>
		private static void FFT(Complex[] a, int offset, int stride, int n, int sign)
		{
			// Bit-reversal reorder; n must be a power of two.
			for (int i = 1, j = 0; i < n; i++)
			{
				int bit = n >> 1;
				for (; (j & bit) != 0; bit >>= 1)
					j ^= bit;
				j ^= bit;
				if (i < j)
				{
					Complex c = a[offset + i * stride];
					a[offset + i * stride] = a[offset + j * stride];
					a[offset + j * stride] = c;
				}
			}
			for (int len = 2; len <= n; len <<= 1)
			{
				// wl = e^(sign*2*pi*i/len) is the twiddle step for this stage.
				Complex wl = Complex.FromPolarCoordinates(1, sign * 2 * Math.PI / len);
				for (int i = 0; i < n; i += len)
				{
					Complex wk = 1;
					for (int j = 0; j < len / 2; j++)
					{
						int u = offset + (i + j) * stride, v = u + len / 2 * stride;
						Complex c = a[v] * wk;
						a[v] = a[u] - c;
						a[u] += c;
						wk *= wl;
					}
				}
			}
			if (sign > 0)
				for (int i = 0; i < n; i++)
					a[offset + i * stride] /= n;
		}
	}
}
