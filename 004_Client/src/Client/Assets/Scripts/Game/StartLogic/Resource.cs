// The namespace StartManager imports; none of the types it uses live in it.
namespace Resource { }
