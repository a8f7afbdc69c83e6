# Converter script: a raw 0-255 sensor level to a percentage with one decimal.
import clr
clr.AddReference("Dratavo.Connect.SemanticEngine.Conversions")
from Dratavo.Connect.SemanticEngine.Conversions import Converter

class RawToPercent(Converter):
    def __new__(cls):
        return Converter.__new__(cls, "RawToPercent")

    def Execute(self, args):
        return str(round(int(args[0]) * 100.0 / 255, 1))

store.Add(RawToPercent())
