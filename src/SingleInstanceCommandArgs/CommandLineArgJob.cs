namespace ZALRIVIO.SingleInstanceCommandArgs
{
    public class CommandLineArgJob
    {
        /// <summary>
        /// Gets the filepath of commandline job
        /// </summary>
        public string Filepath { get; protected set; }

        /// <summary>
        /// Gets and sets the job handling status.
        /// </summary>
        public bool IsJobDone { get; set; }

        public CommandLineArgJob(string filepath)
        { 
            this.Filepath = filepath;

            // Every job starts not done; its handler flags completion through the public setter.
            this.IsJobDone = false;
        }
    }
}
