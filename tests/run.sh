#!/bin/bash
# Runs the built Lanceur.exe under mono, each case in a throwaway HOME whose path holds a space,
# with stubs/navigateur.sh installed as the browser; case 4 needs an X display (xvfb-run).
cd "$(dirname "$0")/.." && dotnet build -nologo -v q || exit 1
EXE=$PWD/bin/Debug/net48/Lanceur.exe STUB=$PWD/stubs/navigateur.sh
unset XDG_DATA_HOME; export MONO_IOMAP=all
reussis=0 rates=0

verifier() { # name, then a command that must succeed
    if "${@:2}"; then reussis=$((reussis + 1)); else rates=$((rates + 1)); echo "ECHEC: $1"; fi
}
nouveau() { export HOME; HOME=$(mktemp -d "/tmp/lanceur test.XXXXXX"); cd "$HOME" || exit 1; }
profil() { echo "$HOME"/.local/share/*/profil; }
# Registers the stand-in as $1 under App Paths; a suffix as $2 makes the path point at no file.
app_paths() {
    local cle="$HOME/.mono/registry/CurrentUser/software/microsoft/windows/currentversion/app paths/$1"
    mkdir -p "$cle" && ln -sf "$STUB" "$HOME/$1"
    printf '<values>\n<value name=""\ntype="string">%s</value>\n</values>\n' "$HOME/$1$2" > "$cle/values.xml"
}
# Installs the stand-in in the usual folder under local app data, e.g. Google/Chrome/Application/chrome.exe.
dossier() { mkdir -p "$HOME/.local/share/${1%/*}" && ln -s "$STUB" "$HOME/.local/share/$1"; }
lancer() { sortie=$(timeout 60 mono "$EXE"); }

# 1. Launch
nouveau; app_paths msedge.exe; lancer
verifier "msedge.exe demarre" test "$(head -1 <<< "$sortie")" = msedge.exe
verifier "--app" grep -qx -- "--app=https://partie-jeu.example/?app" <<< "$sortie"
verifier "--user-data-dir" grep -qxF -- "--user-data-dir=$(profil)" <<< "$sortie"
verifier "--use-angle" grep -qx -- "--use-angle=d3d11" <<< "$sortie"
verifier "profil cree" test -d "$(profil)"

# 2. Which browser
nouveau; app_paths msedge.exe; app_paths chrome.exe; lancer
verifier "Edge avant Chrome" test "$(head -1 <<< "$sortie")" = msedge.exe
nouveau; dossier Google/Chrome/Application/chrome.exe; lancer
verifier "Chrome seul" test "$(head -1 <<< "$sortie")" = chrome.exe
nouveau; app_paths msedge.exe .absent; dossier Microsoft/Edge/Application/msedge.exe; lancer
verifier "App Paths absent, dossier usuel" test "$(head -1 <<< "$sortie")" = msedge.exe

# 3. Local State
nouveau; app_paths msedge.exe; lancer; etat="$(profil)/Local State"
verifier "Local State neuf" test "$(cat "$etat")" = '{"hardware_acceleration_mode":{"enabled":true}}'
printf '{"a":1,"hardware_acceleration_mode" : { "enabled" : false },"b":2}' > "$etat"; lancer
verifier "GPU remis" test "$(cat "$etat")" = '{"a":1,"hardware_acceleration_mode":{"enabled":true },"b":2}'
printf '{"hardware_acceleration_mode":{"x":1,"enabled":false}}' | tee "$HOME/avant" > "$etat"; lancer
verifier "enabled pas en premier" cmp -s "$HOME/avant" "$etat"

# 4. No browser: a message box, then nothing is asserted about what follows it
nouveau; timeout 60 mono "$EXE" 2> /dev/null & pid=$!
fenetre=$(timeout 30 xdotool search --sync --onlyvisible --name . 2> /dev/null | head -1)
verifier "boite de message" test -n "$fenetre"
verifier "pas de Local State" test ! -e "$(profil)/Local State"
xdotool key --window "$fenetre" Return 2> /dev/null; wait $pid

echo "$reussis passed, $rates failed"
[ "$rates" = 0 ]
