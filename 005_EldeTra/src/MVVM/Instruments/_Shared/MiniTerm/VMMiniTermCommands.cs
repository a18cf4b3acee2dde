/*
 * Binding source for the command list window; the private parameterless constructor leaves the
 * list-taking constructor as the only way to create one from outside.
 */
using System.Collections.Generic;

namespace EldeTra.MVVM.Instruments._Shared.MiniTerm
{
    public class VMMiniTermCommands
    {
        #region Properties

        public List<MMiniTermCommands.Command> Commands
        {
            get;
            set;
        }

        #endregion Properties

        #region Constructor

        private VMMiniTermCommands()
        {
        }

        public VMMiniTermCommands(List<MMiniTermCommands.Command> commands)
        {
            this.Commands = commands;
        }

        #endregion Constructor
    }
}
