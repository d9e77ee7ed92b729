/*
 * Represents one item in a CoDeSys project archive by pairing the category it belongs to with its
 * identifier string, both fixed when the item is created.
 */
using _3S.CoDeSys.ProjectArchive;

namespace Seldelio.AP.Inverter.AC30Common.plugin.Model.SourceDownload
{
    internal class ProjectArchiveItem : IProjectArchiveItem
    {
        private IProjectArchiveCategory _category;
        private string _stId;

        /// <summary>
        /// Both values are stored as given, with no validation, so null is accepted for either.
        /// </summary>
        internal ProjectArchiveItem(IProjectArchiveCategory category, string stId)
        {
            _category = category;
            _stId = stId;
        }

        public IProjectArchiveCategory Category
        {
            get { return _category; }
        }

        public string Id
        {
            get { return _stId; }
        }
    }
}
