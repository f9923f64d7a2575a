/*
 * Lists the kinds of mixi objects, starting from DEFAULT at 0, and declares the string callback
 * used for their log updates.
 */
using System;

namespace Mixi.Object
{
    public enum MixiObjectType
    {
        DEFAULT = 0,
        ROOT,		
        TAB,		
        FOLDER,		
        FACTORYFOLDER,
        FACTORY,
        PERSON,
        COMMUNITY,
        DIARY,
        DIARYCOMMENT,
        BBS
    }

    /// <summary>
    /// mixi上のオブジェクトの状態変化イベントのハンドラ
    /// </summary>
    public delegate void LogUpdateHandler(string log);
}
