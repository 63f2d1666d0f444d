/*
 * Holds one anchor's list index, selection state, reference id and inversion flag.
 */
namespace ViewModels {
    public class AnchorViewModel {
        public int Index { get; set; }
        public bool Selected { get; set; }
        public long RefId { get; set; }
        public bool Invert { get; set; }
    }
}
