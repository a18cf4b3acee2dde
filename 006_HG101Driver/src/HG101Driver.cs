/*
 * Exposes a driver object whose public methods each forward to a lower-level routine and hand back
 * its ResultE, so callers test for SUCCESS or ERRONEOUS. Readings such as firmware, relative
 * humidity and temperature come back through ref parameters, not return values. Disposal follows
 * the standard Dispose pattern.
 */
using System;


namespace HG101Driver
{
  public partial class HG101Driver: IDisposable
  {

    #region declaration
    
     public Double firmver;
    
     public Double DacWaardeIntRH;
    
     public Double DacWaardeIntB;
   #endregion

    #region enumeratie

    /// <summary>
    /// Operatie resultaat
    /// </summary>
    public enum ResultE
    {
      /// <summary>
      /// Er zijn fouten opgetreden
      /// </summary>
      ERRONEOUS = 0,

      /// <summary>
      /// Operatie is succesvol uitgevoerd
      /// </summary>
      SUCCESS = 1
    }
    #endregion

    #region Constructor / destructor


    /// <summary>
    /// Constructor
    /// </summary>
     public HG101Driver()
    {
      
                    
      // All three public fields start at zero.
      firmver = 0;
      DacWaardeIntRH = 0;
      DacWaardeIntB = 0;
    }

    #endregion

    #region Public functies

     public ResultE Connect()
     {
       
       // The result of connection is returned unchanged.
       return connection();
     
     }

    public ResultE SendData(double RHw)
     {
       
       // RHw goes to ecrirRH as given, with no range check at this level.
       return ecrirRH(RHw);

       
     }

    public ResultE SetManualMode()
    {
      return manuel();
    
    }

    public ResultE ReadFirmware(ref double fw)
    {
      // fw is passed by ref so lirefw can overwrite the caller's variable, while the return value
      // reports whether the read succeeded.
      return lirefw(ref fw);
    }

    public ResultE ReceiveDataRH(ref double rh)
    {
      return lireRH(ref rh);
      
    }

    public ResultE ReceiveDataTemperature(ref double temperature)
    {
      return liretemperature(ref temperature);
    
    }


    #endregion

      void hh()
      {
      
      }


    public void InitializeComponent()
    {
    }
    public void Connection()
    {
      // Unlike Connect, this discards the ResultE from connection.
      connection();
    }

    #region IDisposable Members
    protected virtual void Dispose(bool disposing)
    {
    }

    public void Dispose()
    {
      Dispose(true);
      // Finalization is suppressed once Dispose(true) has run, and this class declares no
      // finalizer of its own.
      System.GC.SuppressFinalize(this);
    }

    #endregion
  }
}
