# Imports the .NET generic collections by their dotted name and uses them.
import System.Collections.Generic
names = System.Collections.Generic.List[str]()
