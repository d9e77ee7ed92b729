using System;
using _3S.CoDeSys.ProjectArchive;

namespace Seldelio.AP.Inverter.AC30Common.plugin.Model.CodeSys
{
    /// <summary>
    /// Every prompt gets the default value of its result type, so extraction never asks the user.
    /// </summary>
    internal class NotifyHandler : IExtractProjectArchiveNotifyHandler
    {
        private string _stStoredResultKey = Guid.NewGuid().ToString("B");

        public PromptErrorResult PromptError(string stItemOrFile, string stReason)
        {
            return default(PromptErrorResult);
        }

        public PromptOverwriteResult PromptOverwrite(string stItemOrFile, string stAdditionalText)
        {
            return default(PromptOverwriteResult);
        }
    }
}
