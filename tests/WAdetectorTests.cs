using System.Drawing;
using System.Linq;
using Pelrorix;
using Xunit;

namespace Tests
{
	/// <summary>
	/// The rules the two programs rest on: the flow's direction and speed, and its quiver plot.
	/// </summary>
	public class WAdetectorTests
	{
		[Fact]
		public void FlowOfAKnownMotionPointsItsWayAtItsSpeed()
		{
			// blocks: the square moves 1 pixel left and 1 down a frame, which reads (-40, 40)
			string[] files = Enumerable.Range(1, 8).Select(i => JobTests.Data("blocks") + "/blocks." + i + ".gif").ToArray();
			float[,,] flow = new WAdetector().WAComputeOpticalFlow(files);
			Assert.Equal(new[] { 32, 32, 3 }, new[] { flow.GetLength(0), flow.GetLength(1), flow.GetLength(2) });
			float max = 0, vx = 0, vy = 0, n = 0;
			for (int y = 0; y < 32; y++)
				for (int x = 0; x < 32; x++)
					max = System.Math.Max(max, flow[y, x, 2]);
			for (int y = 0; y < 32; y++)
			{
				for (int x = 0; x < 32; x++)
				{
					// Only cells above half the strongest weight are averaged. The strongest cell
					// always qualifies when its weight is positive.
					if (flow[y, x, 2] > max / 2)
					{
						vx += flow[y, x, 0];
						vy += flow[y, x, 1];
						n++;
					}
				}
			}
			Assert.InRange(vx / n, -50, -30);
			Assert.InRange(vy / n, 30, 50);
		}

		[Fact]
		public void QuiverDrawsAnArrowAlongTheFlowAndNothingForNoMotion()
		{
			float[,,] field = new float[3, 3, 2];
			Bitmap B = WAdetector.Quiver(field);
			Assert.Equal(new[] { 48, 48 }, new[] { B.Width, B.Height });
			// An all-zero field draws nothing and does not divide by its zero longest length.
			for (int y = 0; y < 48; y++)
				for (int x = 0; x < 48; x++)
					Assert.Equal(Color.White.ToArgb(), B.GetPixel(x, y).ToArgb());
			// the centre cell's arrow, from (24, 24), points right and down, along (2, 1): not left, up, or along (1, 2)
			field[1, 1, 0] = 2;
			field[1, 1, 1] = 1;
			B = WAdetector.Quiver(field);
			// The arrow runs 16 px along (2, 1)/√5 to about (38.3, 31.2), and (36, 30) lies on it.
			// The other points are its mirrors and a point on the (1, 2) line.
			Assert.Equal(Color.Black.ToArgb(), B.GetPixel(36, 30).ToArgb());
			Assert.Equal(Color.White.ToArgb(), B.GetPixel(12, 30).ToArgb());
			Assert.Equal(Color.White.ToArgb(), B.GetPixel(36, 18).ToArgb());
			Assert.Equal(Color.White.ToArgb(), B.GetPixel(30, 36).ToArgb());
			// Quiver leaves the field unchanged.
			Assert.Equal(2, field[1, 1, 0]);
		}
	}
}
