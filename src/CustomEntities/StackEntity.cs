namespace ZALRIVIO.CustomEntities
{
    /// <summary>
    /// The base version reports success with an empty message.
    /// </summary>
    public abstract class StackEntity
    {
        public StackEntity()
        { 
        }

        /// <summary>
        /// Returns bool if EntityDispose again this method and it will returns 
        /// true. Else false and will provides the error message in errMsg.
        /// </summary>
        public virtual bool EntityDispose(out string errMsg)
        {
            errMsg = string.Empty;
            return true;
        }
    }
}
