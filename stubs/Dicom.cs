// Stand-in for fo-dicom's namespace Dicom, which no package registry here serves.
// Utilities.cs names the namespace in a using directive and calls none of its members.
namespace Dicom
{
}
