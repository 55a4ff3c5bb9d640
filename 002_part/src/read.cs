using System;
using System.Linq;


namespace WA
{
    class Program
    {
        static void Main(string[] args)
        {
            Console.WriteLine("Motion Estimation starts. Reading Arguements");
            // At least four arguments are required, or reading args throws here.
            Console.WriteLine("args[0]: number of group frames  " + args[0]);
            Console.WriteLine("args[1]: Frame Root File Name " + args[1]);
            Console.WriteLine("args[2]: QP of the video  " + args[2]);
            Console.WriteLine("args[3]: Motion File without txt" + args[3]);
           
            string workingDir = "c:/c#/optic_flow_test_data/soccer/";
            int maxNumberOfFrames = 100;
            // Only 100 slots exist, so args[0] above 100 throws inside the loop below. Slots past
            // NumberOfFiles stay null and are still passed on.
            string[] FileNames = new string[maxNumberOfFrames];
            // Non-numeric QP or frame count throws FormatException.
            int QP = Convert.ToInt32(args[2]);
            string motionFile = args[3];

            int NumberOfFiles = Convert.ToInt32(args[0]);// total number of frames that will be used for motion estimationstarts from 0 ends up with NumberOfFiles-1
            
            //for reading N sequential frames
            for (int ii = 0; ii < NumberOfFiles; ii++)
            {
                // Frames must be named root plus index, starting at 0, e.g. root "frame" reads
                // "frame0.bmp".
                FileNames[ii] = workingDir + args[1] + ii + ".bmp";
                Console.WriteLine(FileNames[ii] + "  \n");
            }

            // compute optical flow
            Pelrorix.WAdetector adetect = new Pelrorix.WAdetector();
            // compute motion and store rally in the matrix motion vectors x and y arrtransformed
            float[][,,] MotionVectorsXandY = adetect.WAComputeOpticalFlow(FileNames, args[1], QP, motionFile);
             
            //initalize smooth motion vectors
            float[][,,] smoothedMotionVectorsXandY = new float[MotionVectorsXandY.Length][,,];

            // The last dimension holds 2 planes, 0 for x and 1 for y, sized to match each flow
            // field.
            for (int k = 0; k < MotionVectorsXandY.Length; k++) { smoothedMotionVectorsXandY[k] = new float[MotionVectorsXandY[k].GetLength(0), MotionVectorsXandY[k].GetLength(1), 2]; }
            

            Console.WriteLine(MotionVectorsXandY.Length + "\n");
                     
            for (int ii = 0; ii < MotionVectorsXandY.Length; ii++)
             {
            //smoothing does not make sense at all, since most of the motions are close to zero.
                  for (int j = 0; j < MotionVectorsXandY[ii].GetLength(0); j++)
                    {
                    for (int k = 0; k < MotionVectorsXandY[ii].GetLength(1); k++)
                        {
                           smoothedMotionVectorsXandY[ii][j, k, 0] = MotionVectorsXandY[ii][j, k, 0];
                           smoothedMotionVectorsXandY[ii][j, k, 1] = MotionVectorsXandY[ii][j, k, 1];
                        }
                     }


               System.Drawing.Bitmap quiverbmp = Pelrorix.WAdetector.Quiver(smoothedMotionVectorsXandY[ii]);
              
//labeling saved files by the time        
                int currentTimeDate = (DateTime.Now.Year * 1000 + DateTime.Now.Month * 100 + DateTime.Now.Day);
                // The fields are packed into overlapping decimal places, for example 10:59:30
                // gives 10000 + 5900 + 30 = 15930.
                int currentTimeHours = (DateTime.Now.Hour * 1000 + DateTime.Now.Minute * 100 + DateTime.Now.Second);
            // holds smooth motion between firstframe.bmp-> secframe.bnp ; secFrame.bmp-> thirdframe bmp
                string SavedQuiverFile = workingDir + "simple_flow-" + ii + currentTimeDate + "-" + currentTimeHours + ".bmp";
                
                quiverbmp.Save(SavedQuiverFile);
                Console.WriteLine("kemal  \n");
             }



        }
    }
}
