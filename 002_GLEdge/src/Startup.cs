/*
 * Entry point that takes three path strings, fixes confidence at 0, and runs the whole JSON
 * conversion synchronously, returning a status string.
 */
using System.Threading.Tasks;

namespace GLEdge
{
    public class Startup
    {
        /// <summary>
        /// inputs[0] to inputs[2] must be strings, or null; any other type makes the cast throw.
        /// </summary>
        public async Task<object> Invoke(object[] inputs)
        {
            var xmap1 = (string)inputs[0];
            var xmap2Dir = (string)inputs[1];
            var jsonRoot = (string)inputs[2];

            int confidence = 0;
            
            return Helper.JsonIt(xmap1, xmap2Dir, jsonRoot, confidence);
        }
    }
    static class Helper
    {
        /// <summary>
        /// Runs folder creation, cleanup and conversion in that order. It returns "Helper Error" if
        /// either setup step fails, and "Helper Done" otherwise, even when Start's load did not
        /// succeed.
        /// </summary>
        public static string JsonIt(string xmap1, string xmap2Dir, string jsonRoot, int confidence)
        {
            GLJsonOptions options = new GLJsonOptions()
            {
                Xmap1 = xmap1,
                Xmap2Dir = xmap2Dir,
                JsonRoot = jsonRoot,
                SampleId = 1,
                CurrentAnchorId = 1,
                Confidence = confidence
            };

            GLJsonizer glJsonizer = new GLJsonizer(options);
            
            if (!glJsonizer.CreateOutputDir()) return "Helper Error";
            if (!glJsonizer.CleanOutputFiles()) return "Helper Error";

            glJsonizer.Start();
            
            return "Helper Done";
        }

    }

}
