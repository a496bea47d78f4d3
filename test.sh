#!/usr/bin/env bash
# Starts the page with the stand-in API, once for each table, and checks what the page shows.
cd "$(dirname "$0")" || exit 1
passed=0 failed=0
# $1: the test, $2: the stand-in's table, $3: what the page must show as the reply, $4: how many loads go before
check() {
  ACCOUNTS=$2 ./start.sh > start.log 2>&1 & pid=$!
  for i in $(seq 60); do page=$(curl -sf http://127.0.0.1:8080/WebForm1.aspx) && break; sleep 2; done
  for i in $(seq ${4:-0}); do page=$(curl -sf -m 20 http://127.0.0.1:8080/WebForm1.aspx); done
  kill $pid; wait $pid
  if [[ $page == *"<br/>$3"* ]]; then passed=$((passed + 1)); else failed=$((failed + 1)); echo "FAIL: $1"; cat start.log; fi
}
state=$(python3 -c 'import json; print(json.load(open("stubs/accounts.json"))["N000******"]["extens"]["8000"])')
reply='{"success": true, "exten": "8000", "state": "'"$state"'"}'
check "extension 8000's state" stubs/accounts.json "$reply"
check "the state on the third load" stubs/accounts.json "$reply" 2
other=$(mktemp)
sed 's/"secret": "[^"]*"/"secret": "other"/' stubs/accounts.json > "$other"
check "the refusal of a wrong secret" "$other" '{"success": false, "message": "wrong sig"}'
rm -f "$other"
echo "$passed passed, $failed failed"
[ $failed = 0 ]
