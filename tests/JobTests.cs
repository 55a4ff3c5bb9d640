using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;

namespace Tests
{
	/// <summary>
	/// The two programs, started as they are from the repository's root, in a temporary copy of the sample frames.
	/// </summary>
	public class JobTests
	{
		/// <summary>
		/// The repository's sample frames of one set.
		/// </summary>
		internal static string Data(string set)
		{
			string dir = AppContext.BaseDirectory;
			// Walks up from the test binaries to the first folder holding the data tree.
			while (!Directory.Exists(Path.Combine(dir, "c:")))
				dir = Path.GetDirectoryName(dir);
			return Path.Combine(dir, "c:/c#/optic_flow_test_data", set);
		}

		/// <summary>
		/// Runs a program's Main with empty standard input in a new folder holding a copy of the sample frames (without plots of earlier runs).
		/// </summary>
		private static string Run(string program, params string[] args)
		{
			string root = Directory.CreateTempSubdirectory().FullName, src = Data("");
			// Earlier plots are left out, so each set ends with only the plots of this run.
			foreach (string f in Directory.GetFiles(src, "*", SearchOption.AllDirectories).Where(f => !f.Contains("_flow-")))
			{
				string to = Path.Combine(root, "c:/c#/optic_flow_test_data", Path.GetRelativePath(src, f));
				Directory.CreateDirectory(Path.GetDirectoryName(to));
				File.Copy(f, to);
			}
			// The programs use paths relative to the current directory, and motion.txt is read
			// from here.
			Directory.SetCurrentDirectory(root);
			// Empty input makes any read of standard input hit its end instead of waiting.
			Console.SetIn(new StringReader(""));
			// args is passed as the single argument of Main(string[]).
			Assembly.Load(program).EntryPoint.Invoke(null, new object[] { args });
			return Path.Combine(root, "c:/c#/optic_flow_test_data");
		}

		[Fact]
		public void DemoWritesAPlotForEachSet()
		{
			string data = Run("examples");
			foreach (string set in new[] { "simple", "medium", "complex", "vcbox", "grid", "blocks" })
				Assert.Single(Directory.GetFiles(Path.Combine(data, set), set + "_flow-*.bmp"));
		}

		[Fact]
		public void MotionEstimationWritesTheLevelsAndAPlotOfEachPair()
		{
			string data = Run("read", "4", "frame", "4", "motion");
			string[] lines = File.ReadAllLines("motion.txt");
			Assert.Equal(new[] { "frame0 frame1", "frame1 frame2", "frame2 frame3" }, lines.Where(l => l.StartsWith("frame")));
			// Three header lines, plus one line per cell of the 32 x 32 grid for each of the three
			// pairs.
			Assert.Equal(3 + 3 * 32 * 32, lines.Length);
			// the square, in cells 12 to 19, moves 1 pixel right a frame: about 34 / QP in x, 0 in y
			int[][] square = lines.Select(l => l.Split(' ')).Where(l => l.Length == 4).Select(l => l.Select(int.Parse).ToArray())
				.Where(l => l[0] >= 12 && l[0] < 20 && l[1] >= 12 && l[1] < 20).ToArray();
			Assert.InRange(square.Average(l => l[2]), 5, 12);
			Assert.InRange(square.Average(l => l[3]), -2, 2);
			Assert.Equal(3, Directory.GetFiles(Path.Combine(data, "soccer"), "simple_flow-*.bmp").Length);
		}
	}
}
