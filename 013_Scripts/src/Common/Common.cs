// The namespace LKFileLoader (and 010 skill files) import; none of the types they use live in it.
namespace Common { }
