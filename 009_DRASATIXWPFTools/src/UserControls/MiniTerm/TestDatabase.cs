/*
 * Builds an in-memory MCommand tree with the same shape and names as the first top-level group of
 * MMiniTerm.GetDummyData, without any file access. Unlike that sample, only the root Node_1 and
 * the two leaf commands Node_1_3 and Node_1_4 set Enabled. No node sets IsExpanded, so the rest
 * keep MCommand's defaults for both.
 */
namespace DRASATIX.WPF.Tools.UserControls.MiniTerm
{
    /// <summary>
    /// Static holder for sample data that keeps no state between calls.
    /// </summary>
    public static class TestDatabase
    {
        /// <summary>
        /// Returns one root node rather than an MMiniTerm, so a caller wanting a whole command set
        /// must place it in a Groups collection itself.
        /// </summary>
        public static MCommand GetFamilyTree()
        {
            // The root has four children. Node_1_1 holds Node_1_1_1 with one leaf and Node_1_1_2
            // with three leaves. Node_1_2 holds Node_1_2_1 with one leaf and Node_1_2_2 with two
            // leaves. Node_1_3 and Node_1_4 are leaves with Command and Description values. That
            // gives 1 + 7 + 6 + 2 = 16 nodes, with the deepest leaves such as Node_1_1_1_1 at the
            // fourth level. The nested Groups = { ... } initializers add to the collection each
            // MCommand already holds, so they depend on MCommand creating Groups itself.
            var tree = new MCommand { Enabled = true, Name = "Node_1", Groups = {
                                                                                    new MCommand { Name = "Node_1_1", Groups = {
                                                                                                                                new MCommand { Name = "Node_1_1_1", Groups = {
                                                                                                                                                                                new MCommand { Name = "Node_1_1_1_1" }
                                                                                                                                                                            }
                                                                                                                                },
                                                                                                                                new MCommand { Name = "Node_1_1_2", Groups = {
                                                                                                                                                                                new MCommand { Name = "Node_1_1_2_1" },
                                                                                                                                                                                new MCommand { Name = "Node_1_1_2_2" },
                                                                                                                                                                                new MCommand { Name = "Node_1_1_2_3" }
                                                                                                                                                                            }
                                                                                                                                }
                                                                                                              }
                                                                                    },
                                                                                    new MCommand { Name = "Node_1_2", Groups = {
                                                                                                                                new MCommand { Name = "Node_1_2_1", Groups = {
                                                                                                                                                                                new MCommand { Name = "Node_1_2_1_1" }
                                                                                                                                                                            }
                                                                                                                                },
                                                                                                                                new MCommand { Name = "Node_1_2_2", Groups = {
                                                                                                                                                                                new MCommand { Name = "Node_1_2_2_1" },
                                                                                                                                                                                new MCommand { Name = "Node_1_2_2_2" }
                                                                                                                                                                            }
                                                                                                                                }
                                                                                                              }
                                                                                    },
                                                                                    new MCommand { Enabled = true, Name = "Node_1_3", Command = "Cmd_1_3", Description = "Desc_1_3" },
                                                                                    new MCommand { Enabled = true, Name = "Node_1_4", Command = "Cmd_1_4", Description = "Desc_1_4" }
                                                                                }
                                        };

            // Each call builds a fresh tree, so changes a caller makes to it do not show up in
            // later calls.
            return tree;
        }
    }
}
