# Example script of the virtual Python device. Each device works with its own copy,
# settings\instruments\DRASATIX_VDPython\VDPython_<serial>.py, made from this file when the
# device is first created; edit that copy.
#
# The lines between the channel definition markers give the device its channels:
#   IN|<title>|<unit>               an input, bound to a channel of another instrument
#   IN|<title>|Constant|<unit>      a constant, entered in the device's settings
#   RETURN|<title>|<unit>           the result, the value executeByCSharp returns
# Units are the names of Physics.UnitE, e.g. TemperatureInCelsius.
#BEGIN_CHANNEL_DEFINITION
#IN|Channel 1|TemperatureInCelsius
#IN|Constant 1|Constant|TemperatureInCelsius
#RETURN|Result|TemperatureInCelsius
#END_CHANNEL_DEFINITION


# Called on every reading cycle. data holds the inputs (in SI units) and the constants by their
# titles, as text.
def executeByCSharp(data):
    return float(data['Channel 1']) + float(data['Constant 1'])
