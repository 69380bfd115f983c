/*
 * Groups document runs under tag names and steps a selection cursor through each group, scrolling
 * to the current run and restyling it. AddTag builds each group in the order runs arrive and
 * starts its cursor at -1, meaning nothing is selected yet. GoToNext, GoToPrev, JumpToFirst and
 * JumpToLast move the cursor and pass the previous position to BringRunIntoView. That method
 * reverts the previous run to the plain highlight style from DocStyle and gives the new run the
 * selected style, so DocStyle must be set before navigating.
 */
using System.Collections.Generic;
using System.Windows.Documents;

namespace Talrotro.GtkDocumentReader
{
    /// <summary>
    /// TagUtil class represents utility for tagging search results and iterate them
    /// </summary>
    class TagUtil
    {
        private readonly Dictionary<string, List<Run>> _tags;
        /// <summary>
        /// Current index per tag, kept in step with _tags; -1 until the first move.
        /// </summary>
        private readonly Dictionary<string, int> _iterators;

        public DocumentStyle DocStyle { get; set; }

        public string SearchString { get; set; }

        public TagUtil()
        {
            _tags = new Dictionary<string, List<Run>>();
            _iterators = new Dictionary<string, int>();
        }

        public void ResetAllTags()
        {
            _tags.Clear();
            _iterators.Clear();
        }

        /// <summary>
        /// An unknown tag is a no-op.
        /// </summary>
        public void ResetTag(string tagName)
        {
            if (!_tags.ContainsKey(tagName))
                return;
            _tags.Remove(tagName);
            _iterators.Remove(tagName);
        }

        /// <summary>
        /// Duplicates are not checked, so a run added twice appears twice in the cycle.
        /// </summary>
        public void AddTag(Run run, string tagName)
        {
            if (_tags.ContainsKey(tagName))
            {
                _tags[tagName].Add(run);
                return;
            }
            else
            {
                _tags[tagName] = new List<Run> { run };
                _iterators[tagName] = -1;
            }
        }

        public void GoToNext(string tagName)
        {
            if (!_tags.ContainsKey(tagName))
                return;

            var oldIt = _iterators[tagName];

            var count = _tags[tagName].Count;
            if (count <= 0)
                return;
            // Wraps around: with 3 runs, index 2 goes to 0, and the initial -1 goes to 0.
            _iterators[tagName] = (_iterators[tagName] + 1) % count;

            BringRunIntoView(oldIt, tagName);

        }

        public void GoToPrev(string tagName)
        {
            if (!_tags.ContainsKey(tagName))
                return;

            var oldIt = _iterators[tagName];

            var count = _tags[tagName].Count;
            if (count <= 0)
                return;

            // Treats the unselected -1 as 0, so the first Prev lands on the last run: (0 + 3 - 1)
            // % 3 = 2. oldIt still holds -1, so no run is restyled back.
            if (_iterators[tagName] < 0)
                _iterators[tagName] = 0;

            _iterators[tagName] = (_iterators[tagName] + count - 1) % count;

            BringRunIntoView(oldIt, tagName);
        }

        public void JumpToFirst(string tagName)
        {
            if (!_tags.ContainsKey(tagName))
                return;

            var oldIt = _iterators[tagName];

            var count = _tags[tagName].Count;
            if (count <= 0)
                return;
            _iterators[tagName] = 0;

            BringRunIntoView(oldIt, tagName);
        }

        public void JumpToLast(string tagName)
        {
            if (!_tags.ContainsKey(tagName))
                return;

            var oldIt = _iterators[tagName];

            var count = _tags[tagName].Count;
            if (count <= 0)
                return;
            _iterators[tagName] = count - 1;

            BringRunIntoView(oldIt, tagName);
        }

        private void BringRunIntoView(int oldIt, string tagName)
        {
            // The selected style is applied last, so with a single run, where the old and new
            // index match, that run ends up selected.
            _tags[tagName][_iterators[tagName]].BringIntoView();
            if (oldIt != -1)
                _tags[tagName][oldIt].Style = DocStyle.GetStyle("style_highlight");
            _tags[tagName][_iterators[tagName]].Style = DocStyle.GetStyle("style_highlight_selected");
        }

    }
}
