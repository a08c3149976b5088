namespace Base
{
    /// <summary>
    /// Class for generic cmd objects
    /// </summary>
    public class SystemCmdAddSystem : CmdBase
    {
        private DBSystemItem mNewSystemItem;

        public SystemCmdAddSystem(DBSystemItem inNewSystemItem)
        {
            mNewSystemItem = inNewSystemItem;
        }

        /// <summary>
        /// Adds the system held by this command to the global collection.
        /// </summary>
        public override void Do()
        {
            base.Do();

            DB.Get().SystemCollection.Add(mNewSystemItem);

        }
    }

    /// <summary>
    /// Class for generic cmd objects
    /// </summary>
    public class SystemCmdModifySystem : CmdBase
    {
        private DBSystemItem mSystemItem;

        public SystemCmdModifySystem(DBSystemItem inSystemItem)
        {
            mSystemItem = inSystemItem;
        }

        public override void Do()
        {
            base.Do();

            DB.Get().SystemCollection.CommitModifications(mSystemItem);
        }
    }


    /// <summary>
    /// A class for deleting a DBSystemItem
    /// </summary>
    public class SystemCmdDeleteSystem : CmdBase
    {
        private DBSystemItem mVictimSystemItem;

        public SystemCmdDeleteSystem(DBSystemItem inVictimSystemItem)
        {
            mVictimSystemItem = inVictimSystemItem;
        }

        /// <summary>
        /// A DBException from the delete is passed on to the caller.
        /// </summary>
        public override void Do()
        {
            base.Do();

            try
            {
                DB.Get().SystemCollection.Delete(mVictimSystemItem);
            }
            catch (DBException)
            {
                throw;
            }
        }
    }

    /// <summary>
    /// Class for generic cmd objects
    /// </summary>
    public class UserCmdAddUser : CmdBase
    {
        private DBUserItem mNewUserItem;

        public UserCmdAddUser(DBUserItem inNewUserItem)
        {
            mNewUserItem = inNewUserItem;
        }

        public override void Do()
        {
            base.Do();

            DB.Get().UserCollection.Add(mNewUserItem);
        }
    }

    /// <summary>
    /// Class for generic cmd objects
    /// </summary>
    public class UserCmdModifyUser : CmdBase
    {
        private DBUserItem mUserItem;

        public UserCmdModifyUser(DBUserItem inUserItem)
        {
            mUserItem = inUserItem;
        }

        public override void Do()
        {
            base.Do();

            DB.Get().UserCollection.CommitModifications(mUserItem);
        }
    }


    /// <summary>
    /// A class for deleting a DBUserItem
    /// </summary>
    public class UserCmdDeleteUser : CmdBase
    {
        private DBUserItem mVictimUserItem;

        public UserCmdDeleteUser(DBUserItem inVictimUserItem)
        {
            mVictimUserItem = inVictimUserItem;
        }

        /// <summary>
        /// As with system deletion, DBException is passed on to the caller.
        /// </summary>
        public override void Do()
        {
            base.Do();

            try
            {
                DB.Get().UserCollection.Delete(mVictimUserItem);
            }
            catch (DBException)
            {
                throw;
            }
        }
    }
}
