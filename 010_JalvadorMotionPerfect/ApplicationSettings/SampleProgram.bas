'Sample program
__loop:
  FOR i = 0 TO 10{breakpoint}
    VR(i) = i * VP_SPEED{modified}
    PRINT i{currentline}
  NEXT i
  WDOG = ON{error}
  IF VFF_GAIN > PLC_AR THEN
    GOTO __loop
  ENDIF
