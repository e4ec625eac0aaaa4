/*
 * Static helpers that pass folder setup, resource lookup and message logging on to MainSpace.App
 * and FenneRo.clib. setup_cs_folders creates the stash and work folders, then registers the work,
 * log and temp paths.
 */
using System.Runtime.CompilerServices;

namespace LordaRel.CS
{
using QPointF = OpenTK.Vector2;

public class CSApp
{
public static string stash_root {
    get { return MainSpace.App.stash_root; }
}

public static void setup_cs_folders ()
{
    string remote_root = stash_root;
    string work_root = MainSpace.App.data_path + "/Library/cs";
    string tmp_root = MainSpace.App.data_path + "/tmp";
    FenneRo.clib.create_path_if (remote_root);
    FenneRo.clib.create_path_if (work_root);
    // work_root is created just above, so set_work and set_log receive a folder that exists;
    // tmp_root is registered without being created here.
    FenneRo.clib.set_work (work_root);
    FenneRo.clib.set_log (work_root);
    FenneRo.clib.set_tmp (tmp_root);
}

public static string WebExplorer_nodes (string path)
{
    string nodes = "";
    return nodes;
}

public static string resource (string fname)
{
    return MainSpace.App.resource (fname);
}

public static void imsg (string format, params object[] args)
{
    FenneRo.clib.csmsg ("{0}", string.Format(format, args));
}
} // end CSApp
} // end LordaRel.CS
