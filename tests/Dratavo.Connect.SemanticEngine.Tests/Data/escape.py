# Tries to reach the operating system, which the converter sandbox forbids.
import os
