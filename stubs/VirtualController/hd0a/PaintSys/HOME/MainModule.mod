MODULE MainModule
    VAR num counter := 0;
    VAR bool ready := FALSE;
    PERS string message := "Hello";
    CONST num maxCount := 10;
    VAR num speeds{3} := [100,200,300];
    VAR pos home := [500,0,800];
    PERS tooldata gun := [TRUE,[[0,0,250],[1,0,0,0]],[2,[0,0,100],[1,0,0,0],0,0,0]];
    LOCAL VAR num hidden := 1;

    PROC main()
        counter := 0;
        TPWrite "Painting starts";
        TPReadFK answer, "Continue?", "Yes", "No", "", "", "";
        counter := counter + 1;
        ready := TRUE;
    ENDPROC

    PROC paint(num layers, \switch fast)
        WaitTime 1;
    ENDPROC

    FUNC num double(num x)
        RETURN x * 2;
    ENDFUNC

    TRAP onAlarm
        TPWrite "Alarm";
    ENDTRAP
ENDMODULE
