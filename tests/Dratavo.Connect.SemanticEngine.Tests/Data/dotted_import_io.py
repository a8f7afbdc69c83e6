# Imports the .NET generic collections by their dotted name, then reaches for System.IO, which the
# converter sandbox forbids.
import System.Collections.Generic
separator = System.IO.Path.DirectorySeparatorChar
