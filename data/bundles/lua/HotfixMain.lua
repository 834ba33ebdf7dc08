-- The hotfix entry script: each patch is installed here with xlua.hotfix(CS.GameLaunch, 'Method', fn).
-- This build ships with no patch.
print('HotfixMain: no patch')
