/*
 * Keeps result elements keyed by name so callers can look one up or list them all. When a name is
 * added again, the first element stays and the later one is dropped without any error.
 */
using FendaVia.Em2s;

namespace FendaVia.Influx.Swmm.Output
{
    public class SwmmRunResultElements
    {
        private readonly Dictionary<string, IResultElement> elements;

        public SwmmRunResultElements()
        {
            this.elements = new Dictionary<string, IResultElement>();
        }

        public void AddRange(IEnumerable<IResultElement> elements)
        {
            ValidationHelper.IsNotNull(elements);
            foreach (var resultElement in elements)
            {
                Add(resultElement);
            }
        }

        public void Add(IResultElement element)
        {
            ValidationHelper.IsNotNull(element);
            // Names are checked before use as keys, so blank names never reach the dictionary.
            ValidationHelper.IsNotNullOrWhiteSpace(element.Name);
            if (!this.elements.ContainsKey(element.Name))
            {
                this.elements.Add(element.Name, element);
            }
        }

        public IResultElement Get(string name)
        {
            if (!this.elements.ContainsKey(name))
            {
                // A missing name raises InvalidOperationException with the name in its message,
                // not KeyNotFoundException.
                throw new InvalidOperationException($"Element {name} not found");
            }
            return this.elements[name];
        }

        public IList<IResultElement> GetAll()
        {
            // Returns a new list, so adding to or removing from it does not change the stored
            // elements.
            return this.elements.Values.ToList();
        }
    }
}
