/*
 * Mutable pair of bounds; a default instance holds default values.
 */
namespace EvriNia.Routes.Training
{
  public struct MinMax< T >
  {
    public T Min { get; set; }
    public T Max { get; set; }
  }
}
