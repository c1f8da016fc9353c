#!/bin/bash
# Builds the updater and the launcher stand-in into a fresh folder, then runs the real IceUpdater.exe
# under Mono against the stand-in, each case in a copy of that folder.
set -u
cd "$(dirname "$0")/.."
out=$(mktemp -d)
dotnet build src -o "$out" >/dev/null && dotnet build stubs -o "$out" >/dev/null || exit 1
cd "$out"
mv IceColdLauncher IceColdLauncher.exe
cp -p IceColdLauncher.exe IceColdLauncher.exe.new
echo >> IceColdLauncher.exe.new
passed=0 failed=0

# Starts the launcher stand-in from file $1, waits until it has logged its id, then runs the updater
# from another folder: it works in its own.
update_with() {
  "./$1" & old=$!
  until [ -s launcher.log ]; do sleep 0.1; done
  SECONDS=0
  (cd / && MONO_IOMAP=all mono "$OLDPWD/IceUpdater.exe")
}
# Waits up to two seconds for a second launcher's id, then prints how many ids were logged.
launchers() {
  for i in {1..20}; do [ $(wc -l < launcher.log) -gt 1 ] && break; sleep 0.1; done
  wc -l < launcher.log
}

update() {
  update_with IceColdLauncher.exe
  [ $(launchers) = 2 ] && ! kill -0 $old 2>/dev/null && [ ! -e IceColdLauncher.exe.new ] &&
    cmp -s "$out/IceColdLauncher.exe.new" IceColdLauncher.exe &&
    [ "$(readlink /proc/$(tail -n 1 launcher.log)/cwd)" = "$PWD" ]
}
new_missing() {
  rm IceColdLauncher.exe.new
  update_with IceColdLauncher.exe
  [ $(launchers) = 1 ] && kill -0 $old && cmp -s "$out/IceColdLauncher.exe" IceColdLauncher.exe
}
# An immutable .new copy fails to move in; the old file stays and its launcher starts again.
new_locked() {
  chattr +i IceColdLauncher.exe.new
  update_with IceColdLauncher.exe
  chattr -i IceColdLauncher.exe.new
  [ $(launchers) = 2 ] && cmp -s "$out/IceColdLauncher.exe" IceColdLauncher.exe
}
# Linux refuses to open a running program's file for writing; the updater kills no "held" process.
old_in_use() {
  ln IceColdLauncher.exe held
  update_with held
  [ $SECONDS -ge 5 ] && [ $(launchers) = 1 ] && cmp -s "$out/IceColdLauncher.exe" IceColdLauncher.exe &&
    cmp -s "$out/IceColdLauncher.exe.new" IceColdLauncher.exe.new
}

for case in update new_missing new_locked old_in_use; do
  dir=$(mktemp -d)
  cp -p "$out"/* "$dir"
  if (cd "$dir" && $case); then passed=$((passed + 1)); else failed=$((failed + 1)); echo "FAILED: $case"; fi
  kill $(cat "$dir/launcher.log") 2>/dev/null
done
echo "$passed passed, $failed failed"
[ $failed = 0 ]
