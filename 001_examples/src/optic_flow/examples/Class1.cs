/*
 * Runs an optical flow computation over six image sequences and saves each result as a quiver
 * bitmap. Each sequence method builds eight frame paths under a fixed directory, passes them to
 * WAdetector.WAComputeOpticalFlow, folds the third channel of the returned per-pixel array into
 * the first two, and hands that two-channel array to WAdetector.Quiver. The bitmap is saved beside
 * the frames under a name stamped with the current date and time, so runs in different seconds
 * write separate files. Main calls the six methods one after another and then waits for Enter.
 */
using System;
using Pelrorix;

namespace WAv2_examples
{
	/// <summary>
	/// Example program that computes the optical flow.
	/// </summary>
	class OpticalFlowDemo
	{
		/// <summary>
		/// Computes and saves the flow for the blocks sequence; the other five methods repeat these
		/// steps with a different directory, frame names and output prefix.
		/// </summary>
		private static void Blocks()
		{
			string sFileBase = "c:/c#/optic_flow_test_data/blocks/";
			int nNumberOfFiles = 8;
			string[] rsFilenames = new string[nNumberOfFiles];
			// Frames here are numbered from 1, so the paths run blocks.1.gif to blocks.8.gif,
			// while the grid and vcbox loops start at 0.
			for (int i = 1; i <= nNumberOfFiles; i++)
				rsFilenames[i-1] = sFileBase + "blocks." + i + ".gif";
			WAdetector D = new WAdetector();
			// The result is indexed [row, column, channel] and must have at least three channels,
			// since channel 2 is read below.
			float[,,] rfFlow = D.WAComputeOpticalFlow(rsFilenames);
			// The output keeps the row and column sizes but only two channels, which is the shape
			// passed to Quiver.
			float[,,] rfFlow_with_mag = new float[rfFlow.GetLength(0),rfFlow.GetLength(1), 2];
			for(int r = 0; r < rfFlow_with_mag.GetLength(0); r++)
			{
				for(int c = 0; c < rfFlow_with_mag.GetLength(1); c++)
				{
					// Channels 0 and 1 are each multiplied by channel 2; for example 0.6, 0.8 and
					// 5 become 3 and 4.
					rfFlow_with_mag[r,c,0] = rfFlow[r,c,0] * rfFlow[r,c,2];
					rfFlow_with_mag[r,c,1] = rfFlow[r,c,1] * rfFlow[r,c,2];
				}
			}
			// Quiver turns the two-channel array into a drawable bitmap that the code below saves
			// to disk.
			System.Drawing.Bitmap OpticalFlow = WAdetector.Quiver(rfFlow_with_mag);
			// Packs the date as year*10000 + month*100 + day, so month 3 and day 5 add 305 to the
			// year term.
			int iDate = System.DateTime.Now.Year * 10000 + System.DateTime.Now.Month * 100 +
				System.DateTime.Now.Day;
			// Packs the time the same way; 9:05:07 gives 90507, which has no leading zero, so the
			// stamp's width varies with the hour.
			int iTime = System.DateTime.Now.Hour * 10000 + System.DateTime.Now.Minute * 100 +
				System.DateTime.Now.Second;
			// The output lands in the same directory as the input frames, with a .bmp extension
			// for the Save call.
			string sFilename = sFileBase + "blocks_flow-" + iDate + "-" + iTime + ".bmp";
			OpticalFlow.Save(sFilename);
		}

		/// <summary>
		/// Grid frames are numbered 0 to 7 in .gif files.
		/// </summary>
		private static void Grid()
		{
			string sFileBase = "c:/c#/optic_flow_test_data/grid/";
			int nNumberOfFiles = 8;
			string[] rsFilenames = new string[nNumberOfFiles];
			for (int i = 0; i < nNumberOfFiles; i++)
				rsFilenames[i] = sFileBase + "grid." + i + ".gif";
			WAdetector D = new WAdetector();
			float[,,] rfFlow = D.WAComputeOpticalFlow(rsFilenames);
			float[,,] rfFlow_with_mag = new float[rfFlow.GetLength(0),rfFlow.GetLength(1), 2];
			for(int r = 0; r < rfFlow_with_mag.GetLength(0); r++)
			{
				for(int c = 0; c < rfFlow_with_mag.GetLength(1); c++)
				{
					rfFlow_with_mag[r,c,0] = rfFlow[r,c,0] * rfFlow[r,c,2];
					rfFlow_with_mag[r,c,1] = rfFlow[r,c,1] * rfFlow[r,c,2];
				}
			}
			System.Drawing.Bitmap OpticalFlow = WAdetector.Quiver(rfFlow_with_mag);
			int iDate = System.DateTime.Now.Year * 10000 + System.DateTime.Now.Month * 100 +
				System.DateTime.Now.Day;
			int iTime = System.DateTime.Now.Hour * 10000 + System.DateTime.Now.Minute * 100 +
				System.DateTime.Now.Second;
			string sFilename = sFileBase + "grid_flow-" + iDate + "-" + iTime + ".bmp";
			OpticalFlow.Save(sFilename);
		}
		/// <summary>
		/// Vcbox frames are numbered 0 to 7 in .gif files, like grid.
		/// </summary>
		private static void Vcbox()
		{
			string sFileBase = "c:/c#/optic_flow_test_data/vcbox/";
			int nNumberOfFiles = 8;
			string[] rsFilenames = new string[nNumberOfFiles];
			for (int i = 0; i < nNumberOfFiles; i++)
				rsFilenames[i] = sFileBase + "vcbox." + i + ".gif";
			WAdetector D = new WAdetector();
			float[,,] rfFlow = D.WAComputeOpticalFlow(rsFilenames);
			float[,,] rfFlow_with_mag = new float[rfFlow.GetLength(0),rfFlow.GetLength(1), 2];
			for(int r = 0; r < rfFlow_with_mag.GetLength(0); r++)
			{
				for(int c = 0; c < rfFlow_with_mag.GetLength(1); c++)
				{
					rfFlow_with_mag[r,c,0] = rfFlow[r,c,0] * rfFlow[r,c,2];
					rfFlow_with_mag[r,c,1] = rfFlow[r,c,1] * rfFlow[r,c,2];
				}
			}
			System.Drawing.Bitmap OpticalFlow = WAdetector.Quiver(rfFlow_with_mag);
			int iDate = System.DateTime.Now.Year * 10000 + System.DateTime.Now.Month * 100 +
				System.DateTime.Now.Day;
			int iTime = System.DateTime.Now.Hour * 10000 + System.DateTime.Now.Minute * 100 +
				System.DateTime.Now.Second;
			string sFilename = sFileBase + "vcbox_flow-" + iDate + "-" + iTime + ".bmp";
			OpticalFlow.Save(sFilename);
		}
		private static void Complex()
		{
			string sFileBase = "c:/c#/optic_flow_test_data/complex/";
			int nNumberOfFiles = 8;
			string[] rsFilenames = new string[nNumberOfFiles];
			// Adding 10 to the loop index gives the frame names anim.10.tif to anim.17.tif.
			for (int i = 0; i < nNumberOfFiles; i++)
				rsFilenames[i] = sFileBase + "anim." + (i+10) + ".tif";
			WAdetector D = new WAdetector();
			float[,,] rfFlow = D.WAComputeOpticalFlow(rsFilenames);
			float[,,] rfFlow_with_mag = new float[rfFlow.GetLength(0),rfFlow.GetLength(1), 2];
			for(int r = 0; r < rfFlow_with_mag.GetLength(0); r++)
			{
				for(int c = 0; c < rfFlow_with_mag.GetLength(1); c++)
				{
					rfFlow_with_mag[r,c,0] = rfFlow[r,c,0] * rfFlow[r,c,2];
					rfFlow_with_mag[r,c,1] = rfFlow[r,c,1] * rfFlow[r,c,2];
				}
			}
			System.Drawing.Bitmap OpticalFlow = WAdetector.Quiver(rfFlow_with_mag);
			int iDate = System.DateTime.Now.Year * 10000 + System.DateTime.Now.Month * 100 +
				System.DateTime.Now.Day;
			int iTime = System.DateTime.Now.Hour * 10000 + System.DateTime.Now.Minute * 100 +
				System.DateTime.Now.Second;
			string sFilename = sFileBase + "complex_flow-" + iDate + "-" + iTime + ".bmp";
			OpticalFlow.Save(sFilename);
		}
		/// <summary>
		/// Same frame naming as Complex, anim.10.tif to anim.17.tif, but read from the medium
		/// directory.
		/// </summary>
		private static void Medium()
		{
			string sFileBase = "c:/c#/optic_flow_test_data/medium/";
			int nNumberOfFiles = 8;
			string[] rsFilenames = new string[nNumberOfFiles];
			for (int i = 0; i < nNumberOfFiles; i++)
				rsFilenames[i] = sFileBase + "anim." + (i+10) + ".tif";
			WAdetector D = new WAdetector();
			float[,,] rfFlow = D.WAComputeOpticalFlow(rsFilenames);
			float[,,] rfFlow_with_mag = new float[rfFlow.GetLength(0),rfFlow.GetLength(1), 2];
			for(int r = 0; r < rfFlow_with_mag.GetLength(0); r++)
			{
				for(int c = 0; c < rfFlow_with_mag.GetLength(1); c++)
				{
					rfFlow_with_mag[r,c,0] = rfFlow[r,c,0] * rfFlow[r,c,2];
					rfFlow_with_mag[r,c,1] = rfFlow[r,c,1] * rfFlow[r,c,2];
				}
			}
			System.Drawing.Bitmap OpticalFlow = WAdetector.Quiver(rfFlow_with_mag);
			int iDate = System.DateTime.Now.Year * 10000 + System.DateTime.Now.Month * 100 +
				System.DateTime.Now.Day;
			int iTime = System.DateTime.Now.Hour * 10000 + System.DateTime.Now.Minute * 100 +
				System.DateTime.Now.Second;
			string sFilename = sFileBase + "medium_flow-" + iDate + "-" + iTime + ".bmp";
			OpticalFlow.Save(sFilename);
		}
		/// <summary>
		/// Same frame naming as Complex and Medium, read from the simple directory.
		/// </summary>
		private static void Simple()
		{
			string sFileBase = "c:/c#/optic_flow_test_data/simple/";
			int nNumberOfFiles = 8;
			string[] rsFilenames = new string[nNumberOfFiles];
			for (int i = 0; i < nNumberOfFiles; i++)
				rsFilenames[i] = sFileBase + "anim." + (i+10) + ".tif";
			WAdetector D = new WAdetector();
			float[,,] rfFlow = D.WAComputeOpticalFlow(rsFilenames);
			float[,,] rfFlow_with_mag = new float[rfFlow.GetLength(0),rfFlow.GetLength(1), 2];
			for(int r = 0; r < rfFlow_with_mag.GetLength(0); r++)
			{
				for(int c = 0; c < rfFlow_with_mag.GetLength(1); c++)
				{
					rfFlow_with_mag[r,c,0] = rfFlow[r,c,0] * rfFlow[r,c,2];
					rfFlow_with_mag[r,c,1] = rfFlow[r,c,1] * rfFlow[r,c,2];
				}
			}
			System.Drawing.Bitmap OpticalFlow = WAdetector.Quiver(rfFlow_with_mag);
			int iDate = System.DateTime.Now.Year * 10000 + System.DateTime.Now.Month * 100 +
				System.DateTime.Now.Day;
			int iTime = System.DateTime.Now.Hour * 10000 + System.DateTime.Now.Minute * 100 +
				System.DateTime.Now.Second;
			string sFilename = sFileBase + "simple_flow-" + iDate + "-" + iTime + ".bmp";
			OpticalFlow.Save(sFilename);
		}
		/// <summary>
		/// Marks the main thread as a single-threaded COM apartment.
		/// </summary>
		[STAThread]
		static void Main(string[] args)
		{
			// Each label is printed before its sequence runs, so the last label shown tells which
			// sequence was in progress if one throws.
			Console.WriteLine("simple...");
			Simple();
			Console.WriteLine("medium...");
			Medium();
			Console.WriteLine("complex...");
			Complex();
			Console.WriteLine("vcbox...");
			Vcbox();
			Console.WriteLine("grid...");
			Grid();
			Console.WriteLine("blocks...");
			Blocks();
			Console.WriteLine("done!");
			// Holds the console open until Enter is pressed, after all six bitmaps have been
			// written.
			Console.ReadLine();
		}
	} // end OpticalFlowDemo
} // end namespace WAv2_examples
