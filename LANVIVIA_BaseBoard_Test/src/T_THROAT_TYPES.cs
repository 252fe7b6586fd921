/// <summary>
/// Throat message codes, starting at 1 like the other sub-signal sets.
/// </summary>
public enum T_THROAT_TYPES
{
  M_SET_LARYNGOSPASM_PRESSURE = 1,                    //Sets the Laryngospasm pressure
  M_SET_PHARYNGIAL_PRESSURE,                          //Sets the Pharyngial resistance pressure
}
