/*
 * Sample AdditionalMenuUI whose overrides only call the base class and whose Unity callbacks are
 * empty.
 */
#define IS_UI_DECLARED
using DralaLia;

public class Example_AdditionalMenu : AdditionalMenuUI
{
    public int test;

    void Start()
    {

    }

    void Update()
    {

    }

    public override void Exit()
    {
        base.Exit();
    }

    public override void Init()
    {
        base.Init();
    }
}
