@echo off
rem Stand-in driver package served by the driver server stand-in: it installs nothing.
exit /b 0
