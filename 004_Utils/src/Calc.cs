namespace Utils
{
  /// <summary> 
  ///  Static class providing various calculation algorithms.
  /// </summary>
  public static class Calc
  {
    /// <summary> 
    ///  Perform a linar approximation in the form y = a * x + b using the given values.
    /// </summary>
    /// <param name="val"> Value to calculate for. </param>
    /// <param name="inpu"> Input 1 </param>
    /// <param name="outu"> Output 1 </param>
    /// <param name="inpo"> Input 2 </param>
    /// <param name="outo"> Output 2 </param>
    /// <returns></returns>
    public static double LinApprox(double val,
                                   double inpu, double outu,
                                   double inpo, double outo)
    {
      // a = (nen) / (npt)
      double npt = (inpo - inpu);
      // When inpo equals inpu, npt is 0 and double division yields infinity or NaN rather than an
      // exception. Example: points (0, 32) and (100, 212) with val 50 give a = 1.8 and 122.
      double a = ((outo - outu) / npt);

      // y = a * (x - x1) + y1
      return (val - inpu) * a + outu;
    }
  }
}
